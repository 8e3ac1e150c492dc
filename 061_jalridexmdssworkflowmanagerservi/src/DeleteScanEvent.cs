using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to support the "Delete scan" operation.
/// </summary>
[Serializable]
internal sealed class DeleteScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Information about what storage types are currently being monitored.
    /// </summary>
    public StorageDto? Storage { get; set; }

    /// <summary>
    /// The list of ScanIds to delete
    /// </summary>
    public required IEnumerable<ScanDeleteInformation> Scans { get; set; }
}

/// <summary>
/// One entry per scan to delete. Each carries its own DeleteHandling, so a single batch can mix
/// forced deletes with deletes that follow retention.
/// </summary>
[Serializable]
internal sealed class ScanDeleteInformation
{
    /// <summary>
    /// The scan id to delete
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// The delete handling to apply when deleting the scan
    /// </summary>
    public required DeleteHandling DeleteHandling { get; set; }
}

/// <summary>
/// ForceDelete and ScanType must always be given. RetentionDateTime may be null, and ForceDelete
/// set to true bypasses retention.
/// </summary>
[Serializable]
internal sealed class DeleteHandling
{
    /// <summary>
    /// Flag to indicate bypassing retention
    /// </summary>
    public required bool ForceDelete { get; set; }

    /// <summary>
    /// The Retention DateTime to use
    /// </summary>
    public DateTime? RetentionDateTime { get; set; }

    /// <summary>
    /// Scan Type
    /// </summary>
    public required ScanType ScanType { get; set; }
}
