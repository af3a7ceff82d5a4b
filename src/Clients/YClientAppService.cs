/*
 * ABP CRUD service that exposes YClient entities, keyed by Guid, as YClientDto, using one DTO for
 * both create and update. The inherited CRUD methods check the policy names overridden below, and
 * GetAllListAsync adds an unpaged list under the list policy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalvotia.Ics.TestRoom.Clients.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.TestRoom.Clients;

public class YClientAppService : 
    CrudAppService<
        YClient,
        YClientDto,
        System.Guid, 
        PagedAndSortedResultRequestDto, 
        CreateUpdateYClientDto, 
        CreateUpdateYClientDto>, 
    IYClientAppService  
{
    /// <summary>
    /// Single reads and list reads share one permission, while create, update and delete each need
    /// their own suffixed permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "TestRoom.YClient";
    protected override string GetListPolicyName { get; set; } = "TestRoom.YClient";
    protected override string CreatePolicyName { get; set; } = "TestRoom.YClient.Create";
    protected override string UpdatePolicyName { get; set; } = "TestRoom.YClient.Update";
    protected override string DeletePolicyName { get; set; } = "TestRoom.YClient.Delete";
    private readonly IYClientRepository _repository;

    public YClientAppService(IYClientRepository repository)
        : base(repository)
    {
        _repository      = repository;
    }

    public virtual async Task<List<YClientDto>> GetAllListAsync()
    {
        // Checked before the repository is queried, so a caller without the list permission gets
        // no data.
        await CheckGetListPolicyAsync();
        // Loads every YClient with no paging or sorting.
        var items= await _repository.GetListAsync();
        return await MapToGetListOutputDtosAsync(items);
    }
}
