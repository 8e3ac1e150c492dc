using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Publish a new event  worker to start processing
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
public class OnDemandFilteredDiscoveryEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan id associated with this request.
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// The workflow ID associated with this scan.
    /// </summary>
    public required string WorkflowId { get; set; }

    /// <summary>
    /// The discovery information required when performing an on demand discovery.
    /// </summary>
    public required ObjectDatabaseDiscoveryInformation DiscoveryInformation { get; set; }

    /// <summary>
    /// The criteria to discover only certain files.
    /// </summary>
    public required FileEnumerationFilter FileEnumerationFilter { get; set; }
}
