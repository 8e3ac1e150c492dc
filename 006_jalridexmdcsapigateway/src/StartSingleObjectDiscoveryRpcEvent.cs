/*
 * Event bus message asking discovery to handle a single object for a scan. It pairs the scan id
 * with the object's discovery information. The internal constructor rejects null for either value.
 * DataMember names fix the serialized field names.
 */
using System;
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    internal sealed class StartSingleObjectDiscoveryRpcEvent : EventBusInternalMessage
    {
        internal StartSingleObjectDiscoveryRpcEvent(string scanId, ObjectDiscoveryInformation objectDiscoveryInformation)
        {
            ScanId = scanId ?? throw new ArgumentNullException(nameof(scanId));
            ObjectDiscoveryInformation = objectDiscoveryInformation ?? throw new ArgumentNullException(nameof(objectDiscoveryInformation));
        }
        
        [DataMember(Name= "ScanId")]
        public string ScanId { get; set; }

        [DataMember(Name= "ObjectDiscoveryInformation")]
        public ObjectDiscoveryInformation ObjectDiscoveryInformation { get; set; }
    }
}
