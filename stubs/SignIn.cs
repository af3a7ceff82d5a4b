// Stand-in for the sign-in server: signs in the user named in the X-User header when configuration
// Users:<name> lists them. That value, comma-separated, is the permissions granted to them (the
// stand-in for the permission store), each a "permission" claim. No header or an unknown name: not
// signed in.
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Stubs.SignIn
{
    public class UserHeaderAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "UserHeader";
        private readonly IConfiguration _configuration;

        public UserHeaderAuthenticationHandler(
            IOptionsMonitor<AuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            IConfiguration configuration)
            : base(options, logger, encoder)
        {
            _configuration = configuration;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string name = Request.Headers["X-User"];
            var grants = string.IsNullOrEmpty(name) ? null : _configuration["Users:" + name];
            if (grants == null)
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }
            var claims = grants.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(permission => new Claim("permission", permission))
                .Append(new Claim(ClaimTypes.Name, name));
            var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
        }
    }
}
