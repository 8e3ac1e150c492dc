/*
 * Log-message event carrying the scans to delete, plus the two serializable types that hold each
 * scan's ID and how its deletion is handled.
 */
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class DeleteScanEvent : EventBusInternalLogMessage
{
    public required IEnumerable<ScanDeleteInformation> Scans { get; set; }

}

[Serializable]
public sealed class ScanDeleteInformation
{
    public required string ScanId { get; set; }
    public required DeleteHandling DeleteHandling { get; set; }
}

[Serializable]
public sealed class DeleteHandling
{
    public required ScanType ScanType { get; set; }
    public required bool ForceDelete { get; set; }
    /// <summary>
    /// Not required, so when unset it holds default(DateTime), which is DateTime.MinValue.
    /// </summary>
    public DateTime RetentionDateTime { get; set; }
}
