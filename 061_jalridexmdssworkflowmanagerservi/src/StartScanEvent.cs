using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to promote the start of the scan.
/// </summary>
[Serializable]
internal sealed class StartScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The ID of the storage to monitor.
    /// </summary>
    public required string StorageId { get; set; }

    /// <summary>
    /// Name used for display purposes for this scan.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// The scan schedule id of this scan
    /// </summary>
    public string? ScanScheduleId { get; set; }

    /// <summary>
    /// The type of scan this scan is using.
    /// </summary>
    public ScanType ScanType { get; set; }

    /// <summary>
    /// The scan partition is only required when querying certain operating systems and if its
    /// related to the special scan counter.
    /// </summary>
    public string? ScanPartition { get; set; }

    /// <summary>
    /// The additional properties that will create a scan with the generated scan_id.
    /// </summary>
    public string? AdditionalProperties { get; set; }

    /// <summary>
    /// Unique workflow ID that governs how this scan will be processed during workflow execution.
    /// </summary>
    public required string WorkflowId { get; set; }

    /// <summary>
    /// Information about what types of file source sources will be monitored.
    /// </summary>
    public required ScanConfigDto ScanConfigDto { get; set; }

    /// <summary>
    /// The base URL of the MDSS instance from which the request originated.
    /// </summary>
    public string? MdssBaseUrl { get; set; }
}
