using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// Published on the "object_discovery_finished" routing key of the "storage_discovery_discovery"
/// exchange.
/// </summary>
[Serializable]
public sealed class ObjectDiscoveryFinishedEvent : EventBusInternalMessage
{
    public ObjectDiscoveryFinishedEvent() { }

    [SetsRequiredMembers]
    public ObjectDiscoveryFinishedEvent(string scanId, ObjectInformation objectInformation, DownloadObjectInformation downloadObjectInformation, ObjectDiscoveryType objectDiscoveryType)
    {
        ScanId = scanId;
        ObjectInformation = objectInformation;
        DownloadObjectInformation = downloadObjectInformation;
        ObjectDiscoveryType = objectDiscoveryType;
    }

    /// <summary>
    /// The ID of the scan that triggered this discovery
    /// </summary>
    public required string ScanId { get; set; }
    /// <summary>
    /// Defaults to empty rather than null.
    /// </summary>
    public IEnumerable<string> Passwords { get; set; } = [];
    public required ObjectInformation ObjectInformation { get; set; }
    [Newtonsoft.Json.JsonProperty(TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto)] // the bus serializes with Newtonsoft: keep the derived download type
    public required DownloadObjectInformation DownloadObjectInformation { get; set; }

    /// <summary>
    /// The type of the discovered object. <see cref="ObjectDiscoveryType.Normal"/>, <see cref="ObjectDiscoveryType.Update"/>, <see cref="ObjectDiscoveryType.Versioning"/>
    /// </summary>
    public required ObjectDiscoveryType ObjectDiscoveryType { get; set; }

    /// <summary>
    /// Used only when the <see cref="ObjectDiscoveryType"/> is equal to <see cref="ObjectDiscoveryType.Versioning"/>,
    /// containing information about the versions of the file being discovered.
    /// <br/>
    /// It should contain all the file versions, including the current one.
    /// This property should be filled and have at least one element if the file is using versioning,
    /// i.e. if the <see cref="ObjectDiscoveryType"/> is <see cref="ObjectDiscoveryType.Versioning"/>
    /// </summary>
    public IEnumerable<FileVersionsInformation> FileVersionsInformation { get; set; } = [];
    
    /// <summary>
    /// Used when <see cref="ObjectInformation"/> has a path to a folder
    /// </summary>
    public DateTime? FolderDiscoveredTime { get; set; }
    
    /// <summary>
    /// Defaults to false when the sender does not set it.
    /// </summary>
    public bool WasParentRetried { get; set; }
}
