/*
 * Declares the application-service contracts of the test-room module. For each record kind (Y, W
 * and K) there is a service that closes a record, returns a per-day count report and retransmits a
 * record by id, a detail service that lists the lines of one record, and a client service that
 * lists the registered stations. A combined report service and the rule services sit alongside
 * them. Every interface extends IApplicationService, which the host's ABP MVC module exposes as
 * HTTP actions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.TestRoom.Clients.Dtos;
using Zalvotia.Ics.TestRoom.Records.Dtos;
using Zalvotia.Ics.TestRoom.Rules.Dtos;

namespace Zalvotia.Ics.TestRoom.Records
{
    public interface IYRecordAppService : IApplicationService
    {
        /// <summary>
        /// The input carries the same close fields the record itself stores: IsClosed, CloseTime,
        /// CloserId, CloserName and the three texts.
        /// </summary>
        Task<YRecordDto> CloseAsync(Guid id, CloseYRecordDto input);
        Task<List<YRecordCountReportDto>> GetCountReportListAsync();
        Task RetransmissionAsync(Guid id);
    }

    public interface IWRecordAppService : IApplicationService
    {
        Task<WRecordDto> CloseAsync(Guid id, CloseWRecordDto input);
        /// <summary>
        /// Returns the same per-day shape as the Y service rather than a W-specific report type.
        /// </summary>
        Task<List<YRecordCountReportDto>> GetCountReportListAsync();
        Task RetransmissionAsync(Guid id);
    }

    public interface IKRecordAppService : IApplicationService
    {
        Task<KRecordDto> CloseAsync(Guid id, CloseKRecordDto input);
        Task<List<KRecordCountReportDto>> GetCountReportListAsync();
        Task RetransmissionAsync(Guid id);
    }

    public interface IYDetailAppService : IApplicationService
    {
        /// <summary>
        /// recordId is the Id of the parent record, which each returned line holds as its RecordId.
        /// </summary>
        Task<List<YDetailDto>> GetAllListAsync(Guid recordId);
    }

    public interface IWDetailAppService : IApplicationService
    {
        Task<List<WDetailDto>> GetAllListAsync(Guid recordId);
    }

    public interface IKDetailAppService : IApplicationService
    {
        Task<List<KDetailDto>> GetAllListAsync(Guid recordId);
    }

    public interface IReportAppService : IApplicationService
    {
        Task<TestRoomReportCountDto> GetTodayCountAsync();
        Task<List<RecordCountReportDto>> GetCountReportListAsync();
    }

    /// <summary>
    /// Declares no members of its own, and IApplicationService has none either.
    /// </summary>
    public interface ITestRoomCloseAppService : IApplicationService
    {
    }
}

namespace Zalvotia.Ics.TestRoom.Clients
{
    public interface IYClientAppService : IApplicationService
    {
        Task<List<YClientDto>> GetAllListAsync();
    }

    public interface IWClientAppService : IApplicationService
    {
        Task<List<WClientDto>> GetAllListAsync();
    }

    public interface IKClientAppService : IApplicationService
    {
        Task<List<KClientDto>> GetAllListAsync();
    }
}

namespace Zalvotia.Ics.TestRoom.Rules
{
    public interface IWRuleAppService : IApplicationService
    {
        /// <summary>
        /// Looks up a W rule by its Name rather than by its Id.
        /// </summary>
        Task<WRuleDto> GetByNameAsync(string name);
    }

    public interface IKRuleAppService : IApplicationService
    {
    }
}
