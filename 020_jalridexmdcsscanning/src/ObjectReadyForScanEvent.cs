/*
 * Event-bus message that pairs a MetaDefenderCoreId with the embedded ObjectDiscoveredEvent;
 * neither field is validated.
 */
using jalridex.mdss.eventbus.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.scanning
{
    [DataContract]
    public sealed class ObjectReadyForScanEvent : EventBusInternalMessage
    {
        [DataMember(Name = "MetaDefenderCoreId")]
        public string MetaDefenderCoreId { get; set; }

        [DataMember(Name = "ObjectDiscoveredEvent")]
        public ObjectDiscoveredEvent ObjectDiscoveredEvent { get; set; }
    }
}
