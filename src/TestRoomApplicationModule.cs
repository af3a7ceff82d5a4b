/*
 * Registers the TestRoom application layer as an ABP module, wiring AutoMapper in as the object
 * mapper and loading this assembly's mapping profiles.
 */
using Zalvotia.Ics.MessageNumber;
using Zalvotia.Ics.TestRoom.Localization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.TestRoom;

[DependsOn(
    typeof(TestRoomDomainModule),
    typeof(TestRoomApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule)
)]
[DependsOn(typeof(MessageNumberDomainSharedModule))]
public class TestRoomApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<TestRoomApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate: true, every profile map is checked at startup, so an unmapped
            // destination member fails at startup rather than when a call first maps it.
            options.AddMaps<TestRoomApplicationModule>(validate: true);
        });
    }
}
