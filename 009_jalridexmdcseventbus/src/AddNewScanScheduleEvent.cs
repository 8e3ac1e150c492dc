/*
 * Bus message whose only serialized payload is the ScanScheduleId string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class AddNewScanScheduleEvent : EventBusInternalMessage
{
    [DataMember(Name = "ScanScheduleId")]
    public string ScanScheduleId { get; set; }

}
