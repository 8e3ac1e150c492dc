using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Reconfigures a realtime scan on a storage. StorageId, WorkflowId and ScanConfigDto must be set.
/// ScanId and Name may be null, unlike the response, which returns the configured ScanId.
/// ScanConfigDto is required here but optional in CreateRtpScanEvent.
/// </summary>
[Serializable]
internal sealed class ConfigureRtpScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The ID of the storage to configure.
    /// </summary>
    public required string StorageId { get; set; }

    /// <summary>
    /// The unique identifier that represents the ID of this scan.
    /// </summary>
    public string? ScanId { get; set; }

    /// <summary>
    /// The name of this scan.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// The unique workflow ID that governs how this scan will be processed during workflow execution.
    /// </summary>
    public required string WorkflowId { get; set; }

    /// <summary>
    /// The scan partition.
    /// </summary>
    public string? ScanPartition { get; set; }

    /// <summary>
    /// Information about what types of file source sources will be monitored.
    /// </summary>
    public required ScanConfigDto ScanConfigDto { get; set; }

    /// <summary>
    /// The base URL of the MDSS instance from which the request originated.
    /// </summary>
    public string? MdssBaseUrl { get; set; }
}
