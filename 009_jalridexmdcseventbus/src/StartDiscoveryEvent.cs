/*
 * Carries a ScanId and stays unsealed so StartSingleFileDiscoveryEvent can extend it.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public class StartDiscoveryEvent: EventBusInternalMessage
{
    [DataMember(Name = "ScanId")]
    public string ScanId { get; set; }


}
