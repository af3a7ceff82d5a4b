/*
 * ABP CRUD service that exposes WClient entities, keyed by Guid, as WClientDto, using one DTO for
 * both create and update. The inherited CRUD methods check the policy names overridden below, and
 * GetAllListAsync adds an unpaged list under the list policy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalvotia.Ics.TestRoom.Clients.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.TestRoom.Clients;

public class WClientAppService : 
    CrudAppService<
        WClient,
        WClientDto,
        System.Guid, 
        PagedAndSortedResultRequestDto, 
        CreateUpdateWClientDto, 
        CreateUpdateWClientDto>, 
    IWClientAppService  
{
    /// <summary>
    /// Single reads and list reads share one permission, while create, update and delete each need
    /// their own suffixed permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "TestRoom.WClient";
    protected override string GetListPolicyName { get; set; } = "TestRoom.WClient";
    protected override string CreatePolicyName { get; set; } = "TestRoom.WClient.Create";
    protected override string UpdatePolicyName { get; set; } = "TestRoom.WClient.Update";
    protected override string DeletePolicyName { get; set; } = "TestRoom.WClient.Delete";
    private readonly IWClientRepository _repository;

    public WClientAppService(IWClientRepository repository)
        : base(repository)
    {
        _repository      = repository;
    }
    public virtual async Task<List<WClientDto>> GetAllListAsync()
    {
        // Checked before the repository is queried, so a caller without the list permission gets
        // no data.
        await CheckGetListPolicyAsync();
        // Loads every WClient with no paging or sorting.
        var items= await _repository.GetListAsync();
        return await MapToGetListOutputDtosAsync(items);
    }
}
