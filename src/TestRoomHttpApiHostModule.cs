/*
 * Root module of the host. It pulls in the application, EF Core and ABP MVC modules, makes the
 * request-header sign-in handler the default authentication scheme, and registers localization
 * services.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Stubs.SignIn;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;
using Zalvotia.Ics.TestRoom.EntityFrameworkCore;

namespace Zalvotia.Ics.TestRoom;

[DependsOn(
    typeof(TestRoomApplicationModule),
    typeof(TestRoomEntityFrameworkCoreModule),
    typeof(AbpAspNetCoreMvcModule)
)]
public class TestRoomHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Passing the scheme name to AddAuthentication makes this handler the default for every
        // request.
        context.Services.AddAuthentication(UserHeaderAuthenticationHandler.SchemeName)
            .AddScheme<AuthenticationSchemeOptions, UserHeaderAuthenticationHandler>(UserHeaderAuthenticationHandler.SchemeName, null);
        context.Services.AddLocalization();
    }
}
