/*
 * Bus message whose only own field is a Reason string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class ShutDownDiscoveryServiceEvent : EventBusInternalMessage
{
    [DataMember(Name = "Reason")]
    public string Reason { get; set; }
}
