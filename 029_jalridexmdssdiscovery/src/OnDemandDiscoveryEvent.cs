using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

/// <summary>
/// This type is unsealed and derives from the log-message base, unlike most events here.
/// </summary>
[Serializable]
public class OnDemandDiscoveryEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The ID of the scan that triggered this discovery
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// Discovery information about the object that was already discovered
    /// </summary>
    public required ObjectDatabaseDiscoveryInformation DiscoveryInformation { get; set; }

    /// <summary>
    /// Ids of the objects from the db that must be scanned
    /// </summary>
    public required IEnumerable<string>  FileIds { get; set; }

    /// <summary>
    /// Id of the workflow that must be used in the scan
    /// </summary>
    public required string WorkflowId { get; set; }
}
