namespace Zalvotia.Ics.TestRoom.Records;

/// <summary>State of a K record.</summary>
public enum KRecordState
{
    合格,
    报警
}

/// <summary>State of a W record.</summary>
public enum WRecordState
{
    Qualified,
    Alert
}
