/*
 * Message carrying a single scan schedule id as a string, with no other data.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class AddNewScanScheduleEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(ScanScheduleId))]
    public string ScanScheduleId { get; set; }
}
