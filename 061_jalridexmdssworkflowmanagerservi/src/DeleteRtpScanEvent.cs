using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to support the "Delete realtime scan" operation.
/// </summary>
[Serializable]
internal sealed class DeleteRtpScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Information about what storage types are currently being monitored.
    /// </summary>
    public StorageDto? Storage { get; set; }

    /// <summary>
    /// The list of scans to delete
    /// </summary>
    public required List<ScanDeleteInformation> Scans { get; set; }
}
