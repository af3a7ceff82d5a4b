/*
 * Serves KDetail entities read-only through ABP's ReadOnlyAppService, with both single and list
 * reads guarded by the TestRoom.KRecord permission. Paged lists fall back to Index ordering, while
 * GetAllListAsync returns every detail of one record, unpaged and in Index order.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalvotia.Ics.TestRoom.Records;

public class KDetailAppService : ReadOnlyAppService<
    KDetail,
    KDetailDto, Guid,
    PagedAndSortedResultRequestDto>, //索引，搜寻用
    IKDetailAppService
{
    private readonly IKDetailRepository _repository;

    protected override string GetPolicyName { get; set; } = "TestRoom.KRecord";
    protected override string GetListPolicyName { get; set; } = "TestRoom.KRecord";

    public KDetailAppService(
        IKDetailRepository repository)
        : base(repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Used only when the request names no sort; the trailing OrderBy makes Index the primary sort
    /// key.
    /// </summary>
    protected override IQueryable<KDetail> ApplyDefaultSorting(IQueryable<KDetail> query)
    {
        return base.ApplyDefaultSorting(query)
            .OrderBy(x => x.Index);
    }

    public virtual async Task<List<KDetailDto>> GetAllListAsync(Guid recordId)
    {
        // This is a custom method, so it must check the list permission itself before querying.
        await CheckGetListPolicyAsync();
        var queryable = await _repository.GetQueryableAsync();
        var entities = await
            _repository.AsyncExecuter.ToListAsync(
                queryable.Where(x => x.RecordId == recordId)
                    .OrderBy(x => x.Index));
        return await MapToGetListOutputDtosAsync(entities);
    }
}
