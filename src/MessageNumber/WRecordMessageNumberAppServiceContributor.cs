/*
 * GetInfoAsync checks the base WRecord permission, then loads the WClient codes and builds a
 * deferred query over records matched on Machine. It adds one more state condition for callers
 * lacking the ViewAlert permission. The query runs only when Count is called.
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

public class WRecordMessageNumberAppServiceContributor : IMessageNumberAppServiceContributor, ITransientDependency
{
    private readonly IAuthorizationService AuthorizationService;
    private readonly IStringLocalizer<TestRoomResource> L;
    private readonly IWRecordRepository _repository;
    private readonly IWClientRepository _clientRepository;

    public WRecordMessageNumberAppServiceContributor(IAuthorizationService authorizationService, IStringLocalizer<TestRoomResource> localizer, IWRecordRepository repository,IWClientRepository clientRepository)
    {
        AuthorizationService = authorizationService;
        L                    = localizer;
        _repository          = repository;
        _clientRepository = clientRepository;
    }
    public virtual async Task<MessageNumberInfo> GetInfoAsync()
    {
        // Without the base permission the method returns null and neither repository is queried.
        if (!await AuthorizationService.IsGrantedAsync("TestRoom.WRecord"))
        {
            return null;
        }

        // An empty code list matches no Machine, so the count is then zero.
        var clientCodeArr = await _clientRepository.GetCodeArrayAsync();
        var query       = await _repository.GetQueryableAsync();
        query = query
            .Where(x => clientCodeArr.Contains(x.Machine)).
            Where(x => x.State != WRecordState.Qualified && x.IsClosed == false);
        if (!await AuthorizationService.IsGrantedAsync("TestRoom.WRecord.ViewAlert"))
        {
            // This condition is ANDed onto the state filter above rather than replacing it.
            query = query.Where(x=>x.State == WRecordState.Qualified);
        }

        // Name is looked up in the localization resource on each call.
        return new MessageNumberInfo
        {
            Key      = "WRecord",
            Name     = L["Menu:TestRoomW"],
            Count    = query.Count(),
        };
    }
}
