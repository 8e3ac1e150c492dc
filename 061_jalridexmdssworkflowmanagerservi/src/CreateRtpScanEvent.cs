using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Creates a realtime scan on a storage. The request carries no ScanId; the new ID comes back in
/// CreateRtpScanRpcResponse. Only StorageId and WorkflowId are required, and ScanConfigDto may be
/// null. Name and ScanPartition apply only when an auto-complete scan is expected.
/// </summary>
[Serializable]
internal sealed class CreateRtpScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The ID of the storage to monitor.
    /// </summary>
    public required string StorageId { get; set; }

    /// <summary>
    /// The unique workflow ID that governs how this scan will be processed during workflow execution.
    /// </summary>
    public required string WorkflowId { get; set; }

    /// <summary>
    /// Name of the mdcs scan if auto complete scan is expected for this scan
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Name of the partition where the mdcs scan will be performed, leave it empty if not applicable
    /// Auto complete is expected for this scan
    /// </summary>
    public string? ScanPartition { get; set; }

    /// <summary>
    /// The additional properties
    /// </summary>
    public string? AdditionalProperties { get; set; }

    /// <summary>
    /// Information about what types of file source sources will be monitored.
    /// </summary>
    public ScanConfigDto? ScanConfigDto { get; set; }
}
