/*
 * Event-bus message recording which object was scanned and on which MetaDefenderCoreId; both are
 * plain strings with no null checks.
 */
using jalridex.mdss.eventbus.common;
using System.Runtime.Serialization;

namespace jalridex.mdcs.scanning
{
    [DataContract]
    public sealed class ObjectScannedEvent : EventBusInternalMessage
    {
        [DataMember(Name = "ObjectId")]
        public string ObjectId { get; set; }

        [DataMember(Name = "MetaDefenderCoreId")]
        public string MetaDefenderCoreId { get; set; }
    }
}
