/*
 * Read-only service for K records that lists, filters, closes, counts and republishes them. A
 * paged list is built in three steps: the base query, the filters in CreateFilteredQueryAsync, and
 * then MapToGetListOutputDtosAsync, which maps the records and adds client names. Users without
 * the view-alert permission see only 合格 records, both in the list and in the daily count report.
 * Client codes link records to clients through DeviceNo. RetransmissionAsync republishes a stored
 * record and its details as one distributed event.
 */
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Zalvotia.Ics.TestRoom.Records.Etos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.EventBus.Distributed;

namespace Zalvotia.Ics.TestRoom.Records
{
    public class KRecordAppService : ReadOnlyAppService<KRecord, KRecordDto, Guid, KRecordRequestDto>, IKRecordAppService
    {
        /// <summary>
        /// 获取数据的权限名称
        /// </summary>
        protected override string? GetPolicyName { get; set; } = "TestRoom.KRecord";

        /// <summary>
        /// 获取数据列表（分页）的权限名称
        /// </summary>
        protected override string? GetListPolicyName { get; set; } = "TestRoom.KRecord";

        /// <summary>
        /// 查看故障消息数据的权限名称
        /// </summary>
        protected virtual string? ViewAlertPolicyName { get; set; } = "TestRoom.KRecord.ViewAlert";

        private readonly IKRecordRepository _repository;
        private readonly IKDetailRepository _detailRepository;
        private readonly IKClientRepository _clientRepository;
        private readonly IDistributedEventBus _distributedEventBus;

        /// <summary>
        /// The same record repository goes to the base class, which uses it for the standard get
        /// and list queries, and is also kept for the custom methods.
        /// </summary>
        public KRecordAppService(IKRecordRepository repository,
            IKDetailRepository detailRepository,
            IKClientRepository clientRepository,
            IDistributedEventBus distributedEventBus) : base(repository)
        {
            _repository = repository;
            _detailRepository = detailRepository;
            _clientRepository = clientRepository;
            _distributedEventBus = distributedEventBus;
        }


        #region 重写基础方法
        /// <summary>
        /// 创建分页查询的自定义查询条件
        /// 在这里，我们可以扩展分页数据的查询条件。
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected override async Task<IQueryable<KRecord>> CreateFilteredQueryAsync(KRecordRequestDto input)
        {
            var query = await base.CreateFilteredQueryAsync(input);

            // The restriction applies only while ViewAlertPolicyName is non-empty and the user
            // lacks the view-alert permission.
            if (!string.IsNullOrEmpty(ViewAlertPolicyName) && !await AuthorizationService.IsGrantedAsync("TestRoom.KRecord.ViewAlert"))
            {
                query = query.Where(x => x.State == KRecordState.合格);
            }

            // EndDate is widened by one day, so a midnight EndDate still includes that whole day,
            // while EndTime is an exact exclusive bound. All filters are combined with AND, so
            // OnlyAlert together with a State other than 报警 returns nothing. DeviceNo must match
            // exactly, but TestNo matches as a substring.
            return query.WhereIf(input.BeginDate.HasValue, x => x.RecordTime >= input.BeginDate.Value)
                .WhereIf(input.EndDate.HasValue, x => x.RecordTime < input.EndDate.Value.AddDays(1))
                .WhereIf(input.StartTime.HasValue, x => x.RecordTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.RecordTime < input.EndTime.Value)
                .WhereIf(input.OnlyAlert, x => x.State == KRecordState.报警)
                .WhereIf(!input.DeviceNo.IsNullOrWhiteSpace(), x => x.DeviceNo == input.DeviceNo)
                .WhereIf(input.State.HasValue, x => x.State == input.State)
                .WhereIf(!input.TestNo.IsNullOrWhiteSpace(), x => x.TestNo.Contains(input.TestNo));
        }

        protected override async Task<List<KRecordDto>> MapToGetListOutputDtosAsync(List<KRecord> entities)
        {
            // All clients are loaded once per page and matched in memory. When several clients
            // share a code, the first one wins. A record with no matching client keeps whatever
            // ClientName the mapper set.
            var clients = await _clientRepository.GetListAsync();
            var dtos = ObjectMapper.Map<List<KRecord>, List<KRecordDto>>(entities);

            foreach (var dto in dtos)
            {
                var client = clients.FirstOrDefault(x => x.Code == dto.DeviceNo);
                if (client != null)
                {
                    dto.ClientName = client.Name;
                }
            }
            return dtos;
        }
        #endregion


        #region 自定义方法
        /// <summary>
        /// 关闭报警
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize("TestRoom.KRecord.Close")]
        public virtual async Task<KRecordDto> CloseAsync(Guid id, CloseKRecordDto input)
        {

            // GetAsync throws if the id does not exist. Every close field is then copied from
            // input as given, nulls included.
            var entity = await _repository.GetAsync(id);
            entity.IsClosed = input.IsClosed;
            entity.CloseTime = input.CloseTime;
            entity.CloserId = input.CloserId;
            entity.CloserName = input.CloserName;
            entity.ProblemReason = input.ProblemReason;
            entity.TreatmentMethod = input.TreatmentMethod;
            entity.ProcessingResults = input.ProcessingResults;
            entity = await _repository.UpdateAsync(entity);
            return await MapToGetOutputDtoAsync(entity);

        }

        /// <summary>
        /// 获取统计数据
        /// </summary>
        /// <returns></returns>
        [Authorize]
        public virtual async Task<List<KRecordCountReportDto>> GetCountReportListAsync()
        {
            // The range runs from one month before today up to tomorrow's midnight, giving one
            // entry per day including today. Starting on the 15th after a 30-day month, that is 30
            // + 1 = 31 entries.
            DateTime beginTime = DateTime.Today.AddMonths(-1);
            DateTime endTime = DateTime.Today.AddDays(1);
            var deviceNos = await _clientRepository.GetCodeArrayAsync();

            // Only records whose DeviceNo is a known client code are counted.
            var query = (await _repository.GetQueryableAsync()).Where(x => deviceNos.Contains(x.DeviceNo));
            if (!await AuthorizationService.IsGrantedAsync("TestRoom.KRecord.ViewAlert"))
            {
                query = query.Where(x => x.State == KRecordState.合格);
            }
            var dtoList = new List<KRecordCountReportDto>();

            var tempTime = beginTime;
            while (tempTime < endTime)
            {
                // Each day runs two separate count queries. Count runs right away, so advancing
                // tempTime afterwards does not change results already taken.
                var tempQuery = query.Where(x => x.RecordTime >= tempTime && x.RecordTime < tempTime.AddDays(1));
                var tempDto = new KRecordCountReportDto();
                tempDto.Day = tempTime;
                tempDto.QualifiedCount = tempQuery.Count(x => x.State == KRecordState.合格);
                // Without the view-alert permission the query holds only 合格 records, so this count
                // is then 0.
                tempDto.UnQualifiedCount = tempQuery.Count(x => x.State != KRecordState.合格);
                tempDto.Count = tempDto.QualifiedCount + tempDto.UnQualifiedCount;
                dtoList.Add(tempDto);
                tempTime = tempTime.AddDays(1);
            }
            return dtoList;
        }

        /// <summary>
        /// 重发上传试验数据MQ消息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Authorize("TestRoom.KRecord.Retransmission")]
        public virtual async Task RetransmissionAsync(Guid id)
        {
            var record = await _repository.GetAsync(id);
            // A record with no details is published with an empty detail list.
            var details = await _detailRepository.GetListAsync(x => x.RecordId == id);
            // The record itself is not changed here; only a new event carrying the record and its
            // details is published.
            await _distributedEventBus.PublishAsync(new KTestDataEto()
            {
                RecordEto = ObjectMapper.Map<KRecord, KRecordEto>(record),
                DetailEtoList = ObjectMapper.Map<List<KDetail>, List<KDetailEto>>(details)
            });
        }
        #endregion
    }
}
