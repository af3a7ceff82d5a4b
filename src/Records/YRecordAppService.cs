/*
 * Serves read-only queries over YRecord test records, and adds three operations: closing a record,
 * a per-day count report, and republishing a record on the distributed event bus. Listing narrows
 * results by the request's filters and hides records not marked qualified unless the caller holds
 * the alert-view permission. Every mapped record gets a MachineName taken from the YClient whose
 * code matches its Machine. The list path loads all clients once per call, while the single-record
 * path uses the client cache. CloseAsync reuses the single mapping, so its result carries the name
 * too.
 */
using Zalvotia.Ics.TestRoom.Clients;
using Zalvotia.Ics.TestRoom.Permissions;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Threading;

namespace Zalvotia.Ics.TestRoom.Records;

public class YRecordAppService : ReadOnlyAppService<YRecord, YRecordDto, Guid, YRecordRequestDto>, IYRecordAppService
{
    private readonly IYRecordRepository _repository;
    private readonly IYDetailRepository _detailRepository;
    private readonly IYClientRepository _clientRepository;
    private readonly IDistributedEventBus _distributedEventBus;

    public YRecordAppService(
        IYRecordRepository repository,
        IYDetailRepository detailRepository,
        IYClientRepository clientRepository,
        IDistributedEventBus distributedEventBus
        ) : base(repository)
    {
        LocalizationResource = typeof(Localization.TestRoomResource);
        ObjectMapperContext = typeof(TestRoomApplicationModule);
        _repository = repository;
        _detailRepository = detailRepository;
        _clientRepository = clientRepository;
        _distributedEventBus = distributedEventBus;
    }

    protected override string GetPolicyName { get; set; } = TestRoomPermissions.YRecord.Default;
    protected override string GetListPolicyName { get; set; } = TestRoomPermissions.YRecord.Default;

    /// <summary>
    /// Setting this to null or empty turns off the qualified-only restriction in
    /// CreateFilteredQueryAsync. GetCountReportListAsync checks the permission constant directly,
    /// so overriding this property does not change the report.
    /// </summary>
    protected virtual string ViewAlertPolicyName { get; set; } = TestRoomPermissions.YRecord.ViewAlert;

    protected override async Task<IQueryable<YRecord>> CreateFilteredQueryAsync(YRecordRequestDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        // Records whose IsQualified is false or null are dropped here, so a caller without the
        // permission who sets OnlyAlert gets an empty list.
        if (!ViewAlertPolicyName.IsNullOrEmpty() && !(await AuthorizationService.IsGrantedAsync(ViewAlertPolicyName))) query = query.Where(x => x.IsQualified == true);
        // All filters are ANDed. Date filters are skipped when the date is left at its default
        // MinValue. EndDate counts as a whole day: the bound is midnight after EndDate, exclusive.
        // StartTime and EndTime form a half-open range and can apply alongside the date pair.
        return query
            .WhereIf(!input.Machine.IsNullOrEmpty(), x => x.Machine == input.Machine)
            .WhereIf(!input.StrengthLevel.IsNullOrEmpty(), x => x.StrengthLevel == input.StrengthLevel)
            .WhereIf(!input.TestNo.IsNullOrEmpty(), x => x.TestNo.Contains(input.TestNo!))
            .WhereIf(input.IsQualified != null, x => x.IsQualified == input.IsQualified)
            .WhereIf(input.BeginDate > DateTime.MinValue, x => x.TestTime >= input.BeginDate)
            .WhereIf(input.EndDate > DateTime.MinValue, x => x.TestTime < input.EndDate.AddDays(1))
            .WhereIf(input.StartTime != null, x => x.TestTime >= input.StartTime)
            .WhereIf(input.EndTime != null, x => x.TestTime < input.EndTime)
            .WhereIf(input.OnlyAlert == true, x => x.IsQualified == false);
    }

    protected override IQueryable<YRecord> ApplyDefaultSorting(IQueryable<YRecord> query)
    {
        // Lists come back newest TestTime first.
        return base.ApplyDefaultSorting(query).OrderByDescending(x => x.TestTime);
    }

    [Authorize(TestRoomPermissions.YRecord.Close)]
    public virtual async Task<YRecordDto> CloseAsync(Guid id, CloseYRecordDto input)
    {
        // GetAsync throws when no record has this id, so nothing is written for an unknown id.
        var entity = await _repository.GetAsync(id);
        // Each close field is overwritten from the input, including with null values.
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

    protected override async Task<List<YRecordDto>> MapToGetListOutputDtosAsync(List<YRecord> entities)
    {
        var result = await base.MapToGetListOutputDtosAsync(entities);
        // Every client is loaded once per page rather than once per record. When several clients
        // share a code, the first match wins. Records with no matching client keep whatever
        // MachineName the base mapping set.
        List<YClient>? clients = await _clientRepository.GetListAsync();
        if (clients != null && clients.Count > 0)
        {
            foreach (var dto in result)
            {
                var client = clients.FirstOrDefault(x => x.Code == dto.Machine);
                if (client != null) dto.MachineName = client.Name;
            }
        }
        return result;
    }

    protected override async Task<YRecordDto> MapToGetOutputDtoAsync(YRecord entity)
    {
        var result = await base.MapToGetOutputDtoAsync(entity);
        // Looked up by machine code. A missing client leaves MachineName as the base mapping set
        // it.
        var client = await _clientRepository.GetCacheAsync(entity.Machine);
        if (client != null) result.MachineName = client.Name;
        return result;
    }

    [Authorize]
    public virtual async Task<List<YRecordCountReportDto>> GetCountReportListAsync()
    {
        // The loop below yields one entry per day from beginTime up to endTime, which is left out,
        // each covering midnight to midnight.
        DateTime beginTime = DateTime.Today.AddMonths(-1);
        // The range runs from the same day last month through today. For example, on the 10th
        // after a 30-day month, it yields 21 plus 10, giving 31 entries.
        DateTime endTime = DateTime.Today.AddDays(1);
        var result = new List<YRecordCountReportDto>();

        string[] deviceNos = await _clientRepository.GetCodeArrayAsync();
        var query = await _repository.GetQueryableAsync();
        // Only records from machines whose code belongs to a known client are counted.
        query = query.Where(x => deviceNos.Contains(x.Machine));
        if (!await AuthorizationService.IsGrantedAsync(TestRoomPermissions.YRecord.ViewAlert))
        {
            query = query.Where(x => x.IsQualified == true);
        }

        DateTime tempTime = beginTime;
        while (tempTime < endTime)
        {
            // Each day issues two separate synchronous count queries against the store.
            var tempQuery = query.Where(x => x.TestTime >= tempTime && x.TestTime < tempTime.AddDays(1));
            var temp = new YRecordCountReportDto();
            temp.Day = tempTime;
            temp.QualifiedCount = tempQuery.Count(x => x.IsQualified == true);
            temp.UnQualifiedCount = tempQuery.Count(x => x.IsQualified == false);
            // Records with a null IsQualified fall in neither count, so they are missing from the
            // total.
            temp.Count = temp.QualifiedCount + temp.UnQualifiedCount;
            result.Add(temp);
            tempTime = tempTime.AddDays(1);
        }
        return result;
    }

    [Authorize(TestRoomPermissions.YRecord.Retransmission)]
    public virtual async Task RetransmissionAsync(Guid id)
    {
        var entity = await _repository.GetAsync(id);
        // Details are loaded only when the entity came back without any, so the published entity
        // carries them. The entity itself is the event payload.
        if (entity.Details == null || !entity.Details.Any()) entity.Details = await _detailRepository.GetListByParentIdAsync(entity.Id);
        await _distributedEventBus.PublishAsync(entity);
    }
}
