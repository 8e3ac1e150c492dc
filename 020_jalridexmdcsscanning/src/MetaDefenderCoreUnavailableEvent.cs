/*
 * Event-bus message pairing a MetaDefenderCoreId with an embedded ObjectDiscoveredEvent; the
 * explicit DataMember names keep the wire names fixed if the properties are renamed.
 */
using jalridex.mdss.eventbus.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.scanning
{
    [DataContract]
    public sealed class MetaDefenderCoreUnavailableEvent : EventBusInternalMessage
    {
        [DataMember(Name = "MetaDefenderCoreId")]
        public string MetaDefenderCoreId { get; set; }

        [DataMember(Name = "ObjectDiscoveredEvent")]
        public ObjectDiscoveredEvent ObjectDiscoveredEvent { get; set; }
    }
}
