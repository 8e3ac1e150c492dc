/*
 * Read model of one scan schedule returned by the API; every member is part of the data contract.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ScanScheduleDto
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public DateTime CreatedAt { get; set; }
        [DataMember] public string CreatedBy { get; set; }
        [DataMember] public DateTime NextScanTime { get; set; }
        /// <summary>
        /// This is nullable, unlike NextScanTime, so a schedule can be returned without a last scan
        /// time.
        /// </summary>
        [DataMember] public DateTime? LastScanTime { get; set; }
        [DataMember] public RecurrencePatternDto RecurrencePatternDto { get; set; }
    }
}
