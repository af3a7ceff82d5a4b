/*
 * ABP module marker for the contracts layer; it configures nothing.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.TestRoom;

public class TestRoomApplicationContractsModule : AbpModule
{
}
