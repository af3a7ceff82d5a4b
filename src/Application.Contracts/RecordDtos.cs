/*
 * Read, close and query shapes for the three record kinds, plus close templates and the dashboard
 * counts. The read DTOs add a station name looked up from the matching client, which the entities
 * do not store. The close DTOs carry exactly the close fields each record keeps. The request DTOs
 * extend paging and sorting with filters, and the count DTOs each hold one day.
 */
using System;
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.TestRoom.Records.Dtos;

public class YRecordDto : EntityDto<Guid>
{
    public string Machine { get; set; }
    /// <summary>Name of the YClient whose Code is Machine.</summary>
    public string MachineName { get; set; }
    public string StrengthLevel { get; set; }
    public string TestNo { get; set; }
    /// <summary>
    /// Three-valued: null is neither qualified nor unqualified.
    /// </summary>
    public bool? IsQualified { get; set; }
    public DateTime TestTime { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string CloserName { get; set; }
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

public class YDetailDto : EntityDto<Guid>
{
    public Guid RecordId { get; set; }
    public int Index { get; set; }
}

/// <summary>
/// Mirrors YRecord's close fields one for one; IsClosed is part of the input rather than implied by
/// the call.
/// </summary>
public class CloseYRecordDto
{
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string CloserName { get; set; }
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

/// <summary>
/// Y list filter; because BeginDate and EndDate are not nullable, a client that omits them sends
/// DateTime.MinValue, whereas the nullable StartTime, EndTime, IsQualified and OnlyAlert can simply
/// be absent.
/// </summary>
public class YRecordRequestDto : PagedAndSortedResultRequestDto
{
    public string Machine { get; set; }
    public string StrengthLevel { get; set; }
    public string TestNo { get; set; }
    public bool? IsQualified { get; set; }
    /// <summary>First day, from its midnight.</summary>
    public DateTime BeginDate { get; set; }
    /// <summary>Last day, to its end.</summary>
    public DateTime EndDate { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    /// <summary>
    /// Nullable here, unlike the plain bool OnlyAlert on the W and K requests.
    /// </summary>
    public bool? OnlyAlert { get; set; }
}

/// <summary>One day of a Y or W count report.</summary>
public class YRecordCountReportDto
{
    /// <summary>
    /// One report lists one entry per day.
    /// </summary>
    public DateTime Day { get; set; }
    public int QualifiedCount { get; set; }
    public int UnQualifiedCount { get; set; }
    /// <summary>
    /// A field of its own rather than computed from the two counts above.
    /// </summary>
    public int Count { get; set; }
}

/// <summary>
/// Same fields as the WRecord entity, plus ClientName.
/// </summary>
public class WRecordDto : EntityDto<Guid>
{
    public string Code { get; set; }
    public string GroupNo { get; set; }
    public string StationNo { get; set; }
    public string Machine { get; set; }
    /// <summary>Name of the WClient whose Code is Machine.</summary>
    public string ClientName { get; set; }
    public string Type { get; set; }
    public string Result { get; set; }
    public string Method { get; set; }
    public string Tag { get; set; }
    public string Infomation { get; set; }
    public DateTime ClientTime { get; set; }
    public DateTime RecordTime { get; set; }
    public bool IsDefined { get; set; }
    public WRecordState State { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string CloserName { get; set; }
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

public class WDetailDto : EntityDto<Guid>
{
    public Guid RecordId { get; set; }
    public int Index { get; set; }
    public string Key { get; set; }
}

/// <summary>
/// Mirrors WRecord's close fields one for one.
/// </summary>
public class CloseWRecordDto
{
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string CloserName { get; set; }
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

/// <summary>
/// OnlyAlert is a plain bool, so omitting it sends false, and the only time range is StartTime and
/// EndTime.
/// </summary>
public class WRecordPagedAndSortedResultRequestDto : PagedAndSortedResultRequestDto
{
    public bool OnlyAlert { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string GroupNo { get; set; }
    public string Machine { get; set; }
}

/// <summary>
/// Same fields as KRecord, plus ClientName.
/// </summary>
public class KRecordDto : EntityDto<Guid>
{
    public string DeviceNo { get; set; }
    /// <summary>Name of the KClient whose Code is DeviceNo.</summary>
    public string ClientName { get; set; }
    public string TestNo { get; set; }
    public KRecordState State { get; set; }
    public DateTime RecordTime { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string CloserName { get; set; }
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

public class KDetailDto : EntityDto<Guid>
{
    public Guid RecordId { get; set; }
    public int Index { get; set; }
}

public class CloseKRecordDto
{
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string CloserName { get; set; }
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

/// <summary>
/// The dates and State are nullable, so each can be left out; the string filters arrive as null
/// when omitted and OnlyAlert as false.
/// </summary>
public class KRecordRequestDto : PagedAndSortedResultRequestDto
{
    public DateTime? BeginDate { get; set; }
    public DateTime? EndDate { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public bool OnlyAlert { get; set; }
    public string DeviceNo { get; set; }
    public string TestNo { get; set; }
    /// <summary>
    /// Nullable so that an omitted filter differs from the enum's first member, which a plain enum
    /// would default to.
    /// </summary>
    public KRecordState? State { get; set; }
}

/// <summary>
/// Same shape as YRecordCountReportDto but a separate type, returned by the K service.
/// </summary>
public class KRecordCountReportDto
{
    public DateTime Day { get; set; }
    public int QualifiedCount { get; set; }
    public int UnQualifiedCount { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// Read shape of a close template; its three texts match those of the close DTOs, so a picked
/// template can fill them.
/// </summary>
public class TestRoomCloseDto : EntityDto<Guid>
{
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

public class CreateUpdateTestRoomCloseDto
{
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

/// <summary>Records of each kind since today's midnight.</summary>
public class TestRoomReportCountDto
{
    public int YRecord { get; set; }
    public int WRecord { get; set; }
    public int KRecord { get; set; }
}

/// <summary>
/// One day of the combined report, with the counts of the three kinds side by side.
/// </summary>
public class RecordCountReportDto
{
    public DateTime Day { get; set; }
    public int YCount { get; set; }
    public int WCount { get; set; }
    public int KCount { get; set; }
}
