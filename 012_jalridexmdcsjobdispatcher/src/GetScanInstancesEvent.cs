/*
 * Request event whose get-only filter starts as a fresh MultipleScanInstancesFilter, so its
 * ScanPoolId is null unless set on that filter afterwards.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;
[Serializable]
internal class GetScanInstancesEvent : EventBusInternalMessage
{
    public MultipleScanInstancesFilter MultipleScanInstancesFilter { get; } = new MultipleScanInstancesFilter();
}
