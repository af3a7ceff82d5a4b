/*
 * GetInfoAsync checks the base KRecord permission, then loads the KClient codes and builds a
 * deferred query over records. It adds one more state condition for callers lacking the ViewAlert
 * permission. The query runs only when Count is called while the result object is built.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Zalvotia.Ics.MessageNumber.Toolbars;
using Zalvotia.Ics.TestRoom.Localization;
using Zalvotia.Ics.TestRoom.Records;
using Zalvotia.Ics.TestRoom.Clients;
using Volo.Abp.DependencyInjection;

namespace Zalvotia.Ics.TestRoom.MessageNumber;

/// <summary>
/// Toolbar badge source for KRecord: counts open records in state 报警 whose DeviceNo belongs to a
/// registered KClient.
/// </summary>
public class KRecordMessageNumberAppServiceContributor : IMessageNumberAppServiceContributor, ITransientDependency
{
    private readonly IAuthorizationService AuthorizationService;
    private readonly IStringLocalizer<TestRoomResource> L;
    private readonly IKRecordRepository _repository;
    private readonly IKClientRepository _clientRepository;

    public KRecordMessageNumberAppServiceContributor(IAuthorizationService authorizationService, IStringLocalizer<TestRoomResource> localizer, IKRecordRepository repository,IKClientRepository clientRepository)
    {
        AuthorizationService = authorizationService;
        L                    = localizer;
        _repository          = repository;
        _clientRepository = clientRepository;
    }
    public virtual async Task<MessageNumberInfo> GetInfoAsync()
    {
        // Without the base permission the method returns null and neither repository is queried.
        if (!await AuthorizationService.IsGrantedAsync("TestRoom.KRecord"))
        {
            return null;
        }

        // An empty code list matches no DeviceNo, so the count is then zero.
        var clientCodeArr = await _clientRepository.GetCodeArrayAsync();
        var query       = await _repository.GetQueryableAsync();
        // Both Where calls combine with AND and stay deferred until Count below.
        query = query
            .Where(x => clientCodeArr.Contains(x.DeviceNo)).
            Where(x => x.State == KRecordState.报警 && x.IsClosed == false);
        if (!await AuthorizationService.IsGrantedAsync("TestRoom.KRecord.ViewAlert"))
        {
            // This condition is ANDed onto the device, state and open-record filters above rather
            // than replacing them.
            query = query.Where(x=>x.State == KRecordState.合格);
        }

        // Key names the badge, and Name is looked up in the localization resource on each call.
        return new MessageNumberInfo
        {
            Key      = "KRecord",
            Name     = L["Menu:TestRoomK"],
            Count    = query.Count(),
        };
    }
}
