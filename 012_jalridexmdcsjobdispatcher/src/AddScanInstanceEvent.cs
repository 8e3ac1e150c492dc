/*
 * Event-bus log message whose only data is a required AddScanInstanceDto, the payload for adding a
 * scan instance.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class AddScanInstanceEvent : EventBusInternalLogMessage
{
    public required AddScanInstanceDto ScanInstance { get; set; }
}
