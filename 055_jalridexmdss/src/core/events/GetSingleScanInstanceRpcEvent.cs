/*
 * Serializable event-bus request for one scan instance, selected by a required filter.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

[Serializable]
public sealed class GetSingleScanInstanceRpcEvent : EventBusInternalMessage
{
    public required SingleScanInstanceFilter SingleScanInstanceFilter { get; set; }
}
