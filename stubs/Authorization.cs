// Stand-in for Volo.Abp.Authorization (not served here): permissions as ASP.NET Core policies. Any
// policy name not registered otherwise requires a claim "permission" with that name, and
// IsGrantedAsync asks it for the user of the current request.
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException : Exception
    {
        public AbpAuthorizationException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.AspNetCore.Authorization
{
    public class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName) =>
            await base.GetPolicyAsync(policyName)
            ?? new AuthorizationPolicyBuilder().RequireClaim("permission", policyName).Build();
    }

    /// <summary>The authorization service that knows the user of the current request.</summary>
    public class CurrentUserAuthorizationService : DefaultAuthorizationService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public CurrentUserAuthorizationService(
            IAuthorizationPolicyProvider policyProvider,
            IAuthorizationHandlerProvider handlers,
            ILogger<DefaultAuthorizationService> logger,
            IAuthorizationHandlerContextFactory contextFactory,
            IAuthorizationEvaluator evaluator,
            IOptions<AuthorizationOptions> options,
            IHttpContextAccessor httpContextAccessor)
            : base(policyProvider, handlers, logger, contextFactory, evaluator, options)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public ClaimsPrincipal CurrentPrincipal => _httpContextAccessor.HttpContext?.User ?? new ClaimsPrincipal();
    }

    public static class AbpAuthorizationServiceExtensions
    {
        public static async Task<bool> IsGrantedAsync(this IAuthorizationService authorizationService, string policyName)
        {
            var user = ((CurrentUserAuthorizationService)authorizationService).CurrentPrincipal;
            return (await authorizationService.AuthorizeAsync(user, policyName)).Succeeded;
        }
    }
}
