/*
 * Abstract base that points derived application services at the TestRoom localization resource and
 * at this module's object-mapper configuration.
 */
using Zalvotia.Ics.TestRoom.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.TestRoom;

/* Inherit your application services from this class.
 */
public abstract class TestRoomAppService : ApplicationService
{
    protected TestRoomAppService()
    {
        LocalizationResource = typeof(TestRoomResource);
        ObjectMapperContext = typeof(TestRoomApplicationModule);
    }
}
