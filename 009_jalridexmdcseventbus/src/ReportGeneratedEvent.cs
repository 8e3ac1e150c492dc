/*
 * Bus message whose only own field is the ScanId string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class ReportGeneratedEvent : EventBusInternalMessage
{
    [DataMember(Name = "ScanId")]
    public string ScanId { get; set; }

}
