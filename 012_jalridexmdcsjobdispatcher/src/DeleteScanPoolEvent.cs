/*
 * Log-message event naming, by its ID, the scan pool to delete.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class DeleteScanPoolEvent : EventBusInternalLogMessage
{
    public required string ScanPoolId { get; set; }
}
