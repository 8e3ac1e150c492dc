/*
 * Event-bus message that pairs an ObjectDiscoveredEvent with a MetaDefenderCoreId string,
 * serialized by DataContract under explicit member names.
 */
using jalridex.mdss.eventbus.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.load.balancer.service
{
    [DataContract]
    public sealed class ObjectReadyForScanEvent : EventBusInternalMessage
    {
        /// <summary>
        /// The explicit Name keeps the serialized key the same even if the property is renamed.
        /// </summary>
        [DataMember(Name = "MetaDefenderCoreId")] public string MetaDefenderCoreId { get; set; }
        [DataMember(Name = "ObjectDiscoveredEvent")] public ObjectDiscoveredEvent ObjectDiscoveredEvent { get; set; }
    }
}
