/*
 * ABP CRUD service that exposes KClient entities, keyed by Guid, as KClientDto, using one DTO for
 * both create and update. The inherited CRUD methods check the policy names overridden below, and
 * GetAllListAsync adds an unpaged list under the list policy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalvotia.Ics.TestRoom.Clients.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.TestRoom.Clients;

public class KClientAppService : 
    CrudAppService<
        KClient,
        KClientDto,
        System.Guid, 
        PagedAndSortedResultRequestDto, 
        CreateUpdateKClientDto, 
        CreateUpdateKClientDto>, 
    IKClientAppService  
{
    /// <summary>
    /// Single reads and list reads share one permission, while create, update and delete each need
    /// their own suffixed permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "TestRoom.KClient";
    protected override string GetListPolicyName { get; set; } = "TestRoom.KClient";
    protected override string CreatePolicyName { get; set; } = "TestRoom.KClient.Create";
    protected override string UpdatePolicyName { get; set; } = "TestRoom.KClient.Update";
    protected override string DeletePolicyName { get; set; } = "TestRoom.KClient.Delete";
    private readonly IKClientRepository _repository;

    public KClientAppService(IKClientRepository repository)
        : base(repository)
    {
        _repository      = repository;
    }
    public virtual async Task<List<KClientDto>> GetAllListAsync()
    {
        // Checked before the repository is queried, so a caller without the list permission gets
        // no data.
        await CheckGetListPolicyAsync();
        // Loads every KClient with no paging or sorting.
        var items= await _repository.GetListAsync();
        return await MapToGetListOutputDtosAsync(items);
    }
}
