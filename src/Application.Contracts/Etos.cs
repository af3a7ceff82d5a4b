/*
 * Message shapes for the Y, W and K records and their detail lines, mirroring the entities field
 * for field. Each record Eto nests its lines in Details. KTestDataEto instead pairs a record with
 * a separate detail list, and WCheckResultEEtoDto condenses a W record's outcome into a success
 * flag and the list of its detail keys.
 */
using System;
using System.Collections.Generic;

namespace Zalvotia.Ics.TestRoom.Records.Etos
{
    public class YRecordEto
    {
        public Guid Id { get; set; }
        public string Machine { get; set; }
        /// <summary>
        /// MachineName travels with the message, although the YRecord entity stores only the
        /// Machine code.
        /// </summary>
        public string MachineName { get; set; }
        public string StrengthLevel { get; set; }
        public string TestNo { get; set; }
        /// <summary>
        /// Nullable, so null, true and false are three distinct outcomes; code that counts these
        /// must handle null apart from false.
        /// </summary>
        public bool? IsQualified { get; set; }
        public DateTime TestTime { get; set; }
        public List<YDetailEto> Details { get; set; }
        public bool IsClosed { get; set; }
        public DateTime? CloseTime { get; set; }
        public Guid? CloserId { get; set; }
        public string CloserName { get; set; }
        public string ProblemReason { get; set; }
        public string TreatmentMethod { get; set; }
        public string ProcessingResults { get; set; }
    }

    public class YDetailEto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Equals the Id of the owning YRecordEto.
        /// </summary>
        public Guid RecordId { get; set; }
        /// <summary>
        /// Orders lines within one record; the detail repositories sort by this value.
        /// </summary>
        public int Index { get; set; }
    }

    public class WRecordEto
    {
        public Guid Id { get; set; }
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
        /// <summary>
        /// Qualified or Alert.
        /// </summary>
        public WRecordState State { get; set; }
        public List<WDetailEto> Details { get; set; }
        public bool IsClosed { get; set; }
        public DateTime? CloseTime { get; set; }
        public Guid? CloserId { get; set; }
        public string CloserName { get; set; }
        public string ProblemReason { get; set; }
        public string TreatmentMethod { get; set; }
        public string ProcessingResults { get; set; }
    }

    public class WDetailEto
    {
        public Guid Id { get; set; }
        public Guid RecordId { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// The value gathered into WCheckResultEEtoDto.Keys.
        /// </summary>
        public string Key { get; set; }
    }

    public class KRecordEto
    {
        public Guid Id { get; set; }
        public string DeviceNo { get; set; }
        public string TestNo { get; set; }
        /// <summary>
        /// The same enum the KRecord entity stores.
        /// </summary>
        public KRecordState State { get; set; }
        public DateTime RecordTime { get; set; }
        public List<KDetailEto> Details { get; set; }
        public bool IsClosed { get; set; }
        public DateTime? CloseTime { get; set; }
        public Guid? CloserId { get; set; }
        public string CloserName { get; set; }
        public string ProblemReason { get; set; }
        public string TreatmentMethod { get; set; }
        public string ProcessingResults { get; set; }
    }

    public class KDetailEto
    {
        public Guid Id { get; set; }
        public Guid RecordId { get; set; }
        public int Index { get; set; }
    }

    /// <summary>A K record with its detail lines, as the upload message carries them.</summary>
    public class KTestDataEto
    {
        /// <summary>
        /// Nothing here ties RecordEto.Details to DetailEtoList, so a consumer reading one cannot
        /// assume the other is filled.
        /// </summary>
        public KRecordEto RecordEto { get; set; }
        /// <summary>
        /// Each entry's RecordId should match RecordEto.Id, but this class does not enforce that.
        /// </summary>
        public List<KDetailEto> DetailEtoList { get; set; }
    }
}

namespace Zalvotia.Ics.TestRoom.TestsDtos
{
    using Zalvotia.Ics.TestRoom.Records;

    /// <summary>The check result of a W record; IsSucceed when it is Qualified, Keys from its details.</summary>
    public class WCheckResultEEtoDto
    {
        public string Code { get; set; }
        public DateTime ClientTime { get; set; }
        public DateTime RecordTime { get; set; }
        public string GroupNo { get; set; }
        public string StationNo { get; set; }
        public string Machine { get; set; }
        public bool IsDefined { get; set; }
        public string Type { get; set; }
        public string Result { get; set; }
        public WRecordState State { get; set; }
        public string Method { get; set; }
        public string Tag { get; set; }
        public bool IsSucceed { get; set; }
        public string Infomation { get; set; }
        /// <summary>
        /// One entry per detail line of the record.
        /// </summary>
        public List<string> Keys { get; set; }
    }
}
