/*
 * Wires the EF Core layer in after the domain module. ConfigureServices registers the context, and
 * OnApplicationInitialization runs once when the application starts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.TestRoom.EntityFrameworkCore;

/// <summary>SQLite from connection string Default; the database is created at start when missing.</summary>
[DependsOn(typeof(TestRoomDomainModule))]
public class TestRoomEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // The connection string is read from IConfiguration, so it comes from whatever
        // configuration the host loads.
        context.Services.AddDbContext<TestRoomDbContext>((provider, options) =>
            options.UseSqlite(provider.GetRequiredService<IConfiguration>().GetConnectionString("Default")));
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        // AddDbContext registers the context as scoped, so it is resolved from a fresh scope and
        // disposed with it.
        using var scope = context.ServiceProvider.CreateScope();
        // EnsureCreated applies no migrations: it builds the schema only when the database does
        // not exist and leaves an existing one unchanged even after entities change.
        scope.ServiceProvider.GetRequiredService<TestRoomDbContext>().Database.EnsureCreated();
    }
}
