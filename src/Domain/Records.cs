/*
 * Persisted entities for the three record kinds, their detail lines and the close templates. Each
 * record keeps its own close block (IsClosed, CloseTime, CloserId, CloserName and three texts)
 * rather than pointing to a TestRoomClose. Details point back to their record by RecordId. Only
 * YRecord holds a navigable Details list; W and K details are linked to their records solely
 * through RecordId.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;

namespace Zalvotia.Ics.TestRoom.Records;

public class YRecord : Entity<Guid>
{
    public string Machine { get; set; }
    public string StrengthLevel { get; set; }
    public string TestNo { get; set; }
    /// <summary>
    /// Null, true and false are three distinct states.
    /// </summary>
    public bool? IsQualified { get; set; }
    public DateTime TestTime { get; set; }
    /// <summary>
    /// Not initialized, so it is null on a new YRecord until assigned or loaded; TestRoomDbContext
    /// maps it one-to-many on YDetail.RecordId.
    /// </summary>
    public List<YDetail> Details { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseTime { get; set; }
    public Guid? CloserId { get; set; }
    public string CloserName { get; set; }
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}

public class YDetail : Entity<Guid>
{
    /// <summary>
    /// The Id of the owning YRecord, and the foreign key of that relationship.
    /// </summary>
    public Guid RecordId { get; set; }
    public int Index { get; set; }
}

/// <summary>
/// Has no Details list; its WDetail rows are found through IWDetailRepository by RecordId.
/// </summary>
public class WRecord : Entity<Guid>
{
    public string Code { get; set; }
    public string GroupNo { get; set; }
    public string StationNo { get; set; }
    public string Machine { get; set; }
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

public class WDetail : Entity<Guid>
{
    public Guid RecordId { get; set; }
    public int Index { get; set; }
    public string Key { get; set; }
}

/// <summary>
/// Has no Details list, and IKDetailRepository offers no query by parent, so KDetail rows are
/// reached only through the generic repository.
/// </summary>
public class KRecord : Entity<Guid>
{
    public string DeviceNo { get; set; }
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

public class KDetail : Entity<Guid>
{
    public Guid RecordId { get; set; }
    public int Index { get; set; }
}

/// <summary>A close text: the problem, treatment and result to pick when closing a record.</summary>
public class TestRoomClose : Entity<Guid>
{
    public string ProblemReason { get; set; }
    public string TreatmentMethod { get; set; }
    public string ProcessingResults { get; set; }
}
