using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Event used to discover a file from the web hook object discovery
/// </summary>
[DataContract]
public sealed class WebHookDiscoveryObjectEvent : EventBusInternalMessage
{        
    /// <summary>
    /// No constructor and no null checks, unlike the other discovery events. The caller must set
    /// both properties.
    /// </summary>
    [DataMember(Name = "ScanId")]
    public string ScanId { get; set; }

    [DataMember(Name = "DiscoveryInformation")]
    public ObjectDiscoveryInformation DiscoveryInformation { set; get; }
}
