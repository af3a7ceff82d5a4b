/*
 * Serves read-only queries over W records plus three actions: closing a record, a daily count
 * report and republishing a record's check result on the distributed event bus. List and
 * single-record reads both filter by the caller's alert permission and fill each DTO's ClientName
 * from the client whose Code equals the record's Machine. Listing adds the request filters, then
 * the base class pages and sorts, with RecordTime descending as the default order. CloseAsync and
 * RetransmissionAsync load records by id. RetransmissionAsync also loads that record's detail rows
 * before it publishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Zalvotia.Ics.TestRoom.TestsDtos;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.EventBus.Distributed;

namespace Zalvotia.Ics.TestRoom.Records
{
    public class WRecordAppService : ReadOnlyAppService<WRecord, WRecordDto, Guid, WRecordPagedAndSortedResultRequestDto>, IWRecordAppService
    {
        IWRecordRepository _repository;
        IWDetailRepository _detailRepository;
        IWClientRepository _clientRepository;
        private readonly IDistributedEventBus _distributedEventBus;

        protected override string GetPolicyName { get; set; } = "TestRoom.WRecord";
        protected override string GetListPolicyName { get; set; } = "TestRoom.WRecord";
        /// <summary>
        /// Only checked for being non-empty; the permission actually tested in
        /// CreateFilteredQueryAsync is the literal "TestRoom.WRecord.ViewAlert".
        /// </summary>
        protected virtual string ViewAlertPolicyName { get; set; } = "TestRoom.WRecord.ViewAlert";
        public WRecordAppService(IWRecordRepository repository, IWDetailRepository detailRepository, IWClientRepository clientRepository, IDistributedEventBus distributedEventBus) : base(repository)
        {
            _repository = repository;
            _detailRepository = detailRepository;
            _clientRepository = clientRepository;
            _distributedEventBus = distributedEventBus;
            LocalizationResource = typeof(Localization.TestRoomResource);
            ObjectMapperContext = typeof(TestRoomApplicationModule);
        }
        protected override async Task<IQueryable<WRecord>> CreateFilteredQueryAsync(WRecordPagedAndSortedResultRequestDto input)
        {
            var query = await base.CreateFilteredQueryAsync(input);
            // Callers without the alert permission see only Qualified records, so the OnlyAlert
            // filter below returns nothing for them.
            if (!string.IsNullOrEmpty(ViewAlertPolicyName) && !await AuthorizationService.IsGrantedAsync("TestRoom.WRecord.ViewAlert"))
            {
                query = query.Where(x => x.State == WRecordState.Qualified);
            }
            // StartTime is inclusive and EndTime exclusive, so StartTime 1 May and EndTime 2 May
            // return exactly the records of 1 May; GroupNo matches a substring while Machine must
            // match exactly.
            return query
                .WhereIf(input.OnlyAlert, x => x.State == WRecordState.Alert)
                .WhereIf(input.StartTime.HasValue, x => x.RecordTime >= input.StartTime.Value)
                .WhereIf(input.EndTime.HasValue, x => x.RecordTime < input.EndTime.Value)
                .WhereIf(!input.GroupNo.IsNullOrWhiteSpace(), x => x.GroupNo.Contains(input.GroupNo))
                .WhereIf(!input.Machine.IsNullOrWhiteSpace(), x => x.Machine == input.Machine);

        }
        protected override IQueryable<WRecord> ApplyDefaultSorting(IQueryable<WRecord> query)
        {
            // The descending RecordTime ordering is applied last, so results come out newest
            // first.
            return base.ApplyDefaultSorting(query).OrderByDescending(x => x.RecordTime);
        }
        protected override async Task<List<WRecordDto>> MapToGetListOutputDtosAsync(List<WRecord> entities)
        {
            // All clients are loaded once per page rather than once per record, then searched in
            // memory; a record with no matching client keeps the ClientName produced by the
            // mapper.
            var clients = await _clientRepository.GetListAsync();
            var dtos = ObjectMapper.Map<List<WRecord>, List<WRecordDto>>(entities);
            foreach (var dto in dtos)
            {
                var client = clients.FirstOrDefault(x => x.Code == dto.Machine);
                if (client != null)
                {
                    dto.ClientName = client.Name;
                }
            }
            return dtos;
        }
        protected async override Task<WRecordDto> MapToGetOutputDtoAsync(WRecord entity)
        {
            var dto = ObjectMapper.Map<WRecord, WRecordDto>(entity);
            // The single-record path looks the client up by code through the repository's cache
            // call instead of loading every client.
            var client = await _clientRepository.GetCacheAsync(dto.Machine);
            if (client != null)
            {
                dto.ClientName = client.Name;
            }

            return dto;
        }
        /// <summary>
        /// Every close field is copied from the input as given, null or empty values included, and
        /// the result is mapped through MapToGetOutputDtoAsync so ClientName is filled.
        /// </summary>
        [Authorize("TestRoom.WRecord.Close")]
        public virtual async Task<WRecordDto> CloseAsync(Guid id, CloseWRecordDto input)
        {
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
        [Authorize]
        public virtual async Task<List<YRecordCountReportDto>> GetCountReportListAsync()
        {
            // The window runs from the same date one month ago through today. If today is 15
            // March, the days are 15 Feb to 15 Mar, giving 29 entries in a non-leap year.
            DateTime beginTime = DateTime.Today.AddMonths(-1);
            DateTime endTime = DateTime.Today.AddDays(1);
            // Records whose Machine is not a known client code are left out of every count.
            string[] deviceNos = await _clientRepository.GetCodeArrayAsync();

            var query = await _repository.GetQueryableAsync();
            query = query.Where(x => deviceNos.Contains(x.Machine));
            if (!await AuthorizationService.IsGrantedAsync("TestRoom.WRecord.ViewAlert"))
            {
                query = query.Where(x => x.State == WRecordState.Qualified);
            }

            var list = new List<YRecordCountReportDto>();
            var tempTime = beginTime;
            while (tempTime < endTime)
            {
                // The filter is deferred, but both Count calls run inside this iteration, so they
                // see the current tempTime before it advances. That is two database queries per
                // day.
                var items = query.Where(x => x.RecordTime >= tempTime && x.RecordTime < tempTime.AddDays(1));

                YRecordCountReportDto model = new YRecordCountReportDto();
                model.Day = tempTime;
                model.QualifiedCount = items.Count(x => x.State == WRecordState.Qualified);
                // Every state other than Qualified counts as unqualified, so Count always equals
                // the number of visible records that day.
                model.UnQualifiedCount = items.Count(x => x.State != WRecordState.Qualified);
                model.Count = model.QualifiedCount + model.UnQualifiedCount;
                list.Add(model);
                tempTime = tempTime.AddDays(1);
            }
            return list;
        }
        [Authorize("TestRoom.WRecord.Retransmission")]
        public virtual async Task RetransmissionAsync(Guid id)
        {
            var record = await _repository.GetAsync(id);
            // The detail keys are sent in the event so the receiver gets the record and its detail
            // keys together.
            var details = await _detailRepository.GetListByParentIdAsync(id);
            var detailKeys = details.Select(x => x.Key).ToList();
            // A Qualified record is republished with IsSucceed true, a record whose state compares
            // greater than Qualified with IsSucceed false, and any lower state publishes nothing.
            if (record.State == WRecordState.Qualified)
            {
                await _distributedEventBus.PublishAsync(new WCheckResultEEtoDto()
                {
                    Code = record.Code,
                    ClientTime = record.ClientTime,
                    RecordTime = record.RecordTime,
                    GroupNo = record.GroupNo,
                    StationNo = record.StationNo,
                    Machine = record.Machine,
                    IsDefined = record.IsDefined,
                    Type = record.Type,
                    Result = record.Result,
                    State = record.State,
                    Method = record.Method,
                    Tag = record.Tag,
                    IsSucceed = true,
                    Infomation = record.Infomation,
                    Keys = detailKeys
                });
            }
            else if (record.State > WRecordState.Qualified)
            {
                await _distributedEventBus.PublishAsync(new WCheckResultEEtoDto()
                {
                    Code = record.Code,
                    ClientTime = record.ClientTime,
                    RecordTime = record.RecordTime,
                    GroupNo = record.GroupNo,
                    StationNo = record.StationNo,
                    Machine = record.Machine,
                    IsDefined = record.IsDefined,
                    Type = record.Type,
                    Result = record.Result,
                    State = record.State,
                    Method = record.Method,
                    Tag = record.Tag,
                    IsSucceed = false,
                    Infomation = record.Infomation,
                    Keys = detailKeys
                });

            }
            
        }
    }
}
