using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The on demand discovery event.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public class OnDemandDiscoveryEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// New Scan ID that will be used to create a new scan.
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// The discovery information required when performing an on demand discovery.
    /// </summary>
    public required ObjectDatabaseDiscoveryInformation DiscoveryInformation { get; set; }

    /// <summary>
    /// The list of File IDs that are eligible for reprocessing
    /// </summary>
    public required IEnumerable<string> FileIds { get; set; }

    /// <summary>
    /// The workflow ID to use for processing these files.
    /// </summary>
    public required string WorkflowId { get; set; }
}
