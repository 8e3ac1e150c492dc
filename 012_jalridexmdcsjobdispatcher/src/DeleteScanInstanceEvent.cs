/*
 * Log-message event naming, by its ID, the scan instance to delete.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class DeleteScanInstanceEvent : EventBusInternalLogMessage
{
    public required string ScanInstanceId { get; set; }
}
