/*
 * Bus message whose only own payload is the ScanId string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class DiscoveryStoppedEvent : EventBusInternalMessage
{
    [DataMember(Name = "ScanId")]
    public string ScanId { get; set; }

}
