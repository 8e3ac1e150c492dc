/*
 * Event bus message that starts discovery for one scan, carrying the scan id and the storage
 * discovery information. The constructor rejects null for both. The DataMember names fix the
 * serialized field names.
 */
using System;
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    internal sealed class StartDiscoveryEvent : EventBusInternalMessage
    {
        public StartDiscoveryEvent(string scanId, StorageDiscoveryInformation discoveryInformation )
        {
            ScanId = scanId ?? throw new ArgumentNullException(nameof(scanId));
            DiscoveryInformation = discoveryInformation ?? throw new ArgumentNullException(nameof(discoveryInformation));
        }
        
        [DataMember(Name= "ScanId")]
        public string ScanId { get; set; }

        [DataMember(Name= "DiscoveryInformation")]
        public StorageDiscoveryInformation DiscoveryInformation { get; set; }
    }
}
