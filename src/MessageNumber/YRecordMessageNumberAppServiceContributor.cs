/*
 * GetInfoAsync checks the base YRecord permission, then loads the YClient codes and builds a
 * deferred query over records matched on Machine. Records are selected by the IsQualified flag
 * instead of a state enum. One more condition is added for callers lacking the ViewAlert
 * permission, and the query runs only at Count.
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

public class YRecordMessageNumberAppServiceContributor : IMessageNumberAppServiceContributor, ITransientDependency
{
    private readonly IAuthorizationService AuthorizationService;
    private readonly IStringLocalizer<TestRoomResource> L;
    private readonly IYRecordRepository _repository;
    private readonly IYClientRepository _clientRepository;

    public YRecordMessageNumberAppServiceContributor(IAuthorizationService authorizationService, IStringLocalizer<TestRoomResource> localizer, IYRecordRepository repository,IYClientRepository clientRepository)
    {
        AuthorizationService = authorizationService;
        L                    = localizer;
        _repository          = repository;
        _clientRepository = clientRepository;
    }
    public virtual async Task<MessageNumberInfo> GetInfoAsync()
    {
        // Without the base permission the method returns null and neither repository is queried.
        if (!await AuthorizationService.IsGrantedAsync("TestRoom.YRecord"))
        {
            return null;
        }
        // An empty code list matches no Machine, so the count is then zero.
        var clientCodeArr = await _clientRepository.GetCodeArrayAsync();
        var query       = await _repository.GetQueryableAsync();
        
        query = query
            .Where(x => clientCodeArr.Contains(x.Machine)).
            Where(x => x.IsQualified == false && x.IsClosed == false);
        if (!await AuthorizationService.IsGrantedAsync("TestRoom.YRecord.ViewAlert"))
        {
            // This condition is ANDed onto the IsQualified == false filter above rather than
            // replacing it.
            query = query.Where(x=>x.IsQualified != false);
        }

        // Name is looked up in the localization resource on each call.
        return new MessageNumberInfo
        {
            Key      = "YRecord",
            Name     = L["Menu:TestRoomY"],
            Count    = query.Count(),
        };
    }
}
