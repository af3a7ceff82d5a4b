// Stand-in for Volo.Abp.AspNetCore.Mvc (not served here): MVC takes every ApplicationService class as a
// controller and routes it as ABP's auto API does, and answers the framework's exceptions with
// their status codes.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Mvc
{
    public class AbpAspNetCoreMvcModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            services.AddHttpContextAccessor();
            services.AddAuthorization();
            services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
            services.AddTransient<IAuthorizationService, CurrentUserAuthorizationService>();
            services.AddControllers(options =>
                {
                    options.Conventions.Add(new AbpServiceConvention());
                    options.Filters.Add(new AbpExceptionFilter());
                })
                .ConfigureApplicationPartManager(manager =>
                {
                    manager.FeatureProviders.Add(new ApplicationServiceControllerFeatureProvider());
                    var assembly = typeof(ApplicationService).Assembly;
                    if (!manager.ApplicationParts.OfType<AssemblyPart>().Any(p => p.Assembly == assembly))
                    {
                        manager.ApplicationParts.Add(new AssemblyPart(assembly));
                    }
                });
            services.Replace(ServiceDescriptor.Transient<IControllerActivator, ApplicationServiceControllerActivator>());
        }
    }

    public class ApplicationServiceControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo) =>
            typeof(ApplicationService).IsAssignableFrom(typeInfo) && typeInfo.IsPublic && !typeInfo.IsAbstract && !typeInfo.IsGenericType;
    }

    /// <summary>Creates an app service from the request's services and hands them to it.</summary>
    public class ApplicationServiceControllerActivator : IControllerActivator
    {
        public object Create(ControllerContext context)
        {
            var services = context.HttpContext.RequestServices;
            var controller = ActivatorUtilities.CreateInstance(services, context.ActionDescriptor.ControllerTypeInfo.AsType());
            if (controller is ApplicationService applicationService)
            {
                applicationService.ServiceProvider = services;
            }
            return controller;
        }

        public void Release(ControllerContext context, object controller) => (controller as IDisposable)?.Dispose();
    }

    /// <summary>
    /// api/app/&lt;class name less AppService, kebab-case&gt;[/{id}][/&lt;method name less Async and its
    /// verb prefix, kebab-case&gt;]; the verb from the method name (Get, Create, Update, Delete, else POST).
    /// </summary>
    public class AbpServiceConvention : IApplicationModelConvention
    {
        /// <summary>
        /// Only these four prefixes choose a verb here, whereas ABP's auto API also maps prefixes
        /// such as GetAll, Put, Remove, Add, Insert, Post and Patch.
        /// </summary>
        private static readonly (string Prefix, string Verb)[] Verbs =
            { ("Get", "GET"), ("Create", "POST"), ("Update", "PUT"), ("Delete", "DELETE") };

        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(ApplicationService).IsAssignableFrom(c.ControllerType)))
            {
                var root = "api/app/" + Kebab(RemoveSuffix(controller.ControllerType.Name, "AppService"));
                foreach (var action in controller.Actions)
                {
                    var name = RemoveSuffix(action.ActionMethod.Name, "Async");
                    var (prefix, verb) = Verbs.FirstOrDefault(v => name.StartsWith(v.Prefix));
                    var segment = name == "GetList" ? "" : name.Substring(prefix?.Length ?? 0);
                    verb ??= "POST";
                    var template = root;
                    foreach (var parameter in action.Parameters)
                    {
                        parameter.BindingInfo ??= new BindingInfo();
                        if (parameter.ParameterName == "id")
                        {
                            parameter.BindingInfo.BindingSource = BindingSource.Path;
                            template += "/{id}";
                        }
                        else
                        {
                            var simple = TypeDescriptor.GetConverter(parameter.ParameterType).CanConvertFrom(typeof(string));
                            parameter.BindingInfo.BindingSource = simple || verb is "GET" or "DELETE" ? BindingSource.Query : BindingSource.Body;
                        }
                    }
                    if (segment.Length > 0)
                    {
                        template += "/" + Kebab(segment);
                    }
                    var selector = action.Selectors[0];
                    selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(template));
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint(new[] { verb }));
                    selector.EndpointMetadata.Add(new HttpMethodMetadata(new[] { verb }));
                }
            }
        }

        private static string RemoveSuffix(string name, string suffix) =>
            name.EndsWith(suffix) ? name.Substring(0, name.Length - suffix.Length) : name;

        private static string Kebab(string name) => Regex.Replace(name, "(?<!^)([A-Z])", "-$1").ToLowerInvariant();
    }

    /// <summary>EntityNotFoundException: 404; AbpAuthorizationException: 401 when nobody is signed in, else 403.</summary>
    public class AbpExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            int status;
            if (context.Exception is EntityNotFoundException)
            {
                status = StatusCodes.Status404NotFound;
            }
            else if (context.Exception is AbpAuthorizationException)
            {
                status = context.HttpContext.User.Identity?.IsAuthenticated == true ? StatusCodes.Status403Forbidden : StatusCodes.Status401Unauthorized;
            }
            else
            {
                // Here any other exception is left unhandled, whereas ABP's filter answers it too,
                // by default with a 500.
                return;
            }
            // The body here is just { error: message }, whereas ABP sends an error object holding
            // code, message and details.
            context.Result = new ObjectResult(new { error = context.Exception.Message }) { StatusCode = status };
            context.ExceptionHandled = true;
        }
    }
}
