/*
 * Serves read-only access to Y detail rows under the YRecord permissions. Rows are sorted by
 * Index, and GetAllListAsync returns every detail of one record unpaged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.TestRoom.Records
{
    public class YDetailAppService : ReadOnlyAppService<YDetail, YDetailDto, Guid, PagedAndSortedResultRequestDto>, IYDetailAppService
    {
        IYDetailRepository _repository;
        protected override string GetPolicyName { get; set; } = "TestRoom.YRecord";
        protected override string GetListPolicyName { get; set; } = "TestRoom.YRecord";
        public YDetailAppService(IYDetailRepository repository) : base(repository)
        {
            _repository = repository;
        }
        protected override IQueryable<YDetail> ApplyDefaultSorting(IQueryable<YDetail> query)
        {
            // The base default sorting is replaced entirely, so rows come out in Index order.
            return query.OrderBy(x => x.Index);
        }
        public virtual async Task<List<YDetailDto>> GetAllListAsync(Guid recordId)
        {
            // This custom method does not go through the base list method, so it checks the list
            // permission itself before querying.
            await CheckGetListPolicyAsync();
            var query = await _repository.GetQueryableAsync();
            query = query.Where(x => x.RecordId == recordId).OrderBy(x => x.Index);

            var entities = await AsyncExecuter.ToListAsync(query);
            return await MapToGetListOutputDtosAsync(entities);
        }
    }
}
