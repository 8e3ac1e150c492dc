/*
 * Request event naming, by required ID, the scan whose workflow snapshots are asked for.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class GetScanWorkflowSnapshotsFromScanEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }
}
