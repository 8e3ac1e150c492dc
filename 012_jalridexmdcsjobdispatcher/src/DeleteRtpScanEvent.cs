/*
 * Log-message event listing the scans to delete, each given as a ScanDeleteInformation, the type
 * declared alongside DeleteScanEvent.
 */
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class DeleteRtpScanEvent : EventBusInternalLogMessage
{
    public required IEnumerable<ScanDeleteInformation> Scans { get; set; }
}
