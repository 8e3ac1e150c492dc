/*
 * Event-bus log message whose only payload is a required AddScanPoolDto.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class AddScanPoolEvent : EventBusInternalLogMessage
{
    public required AddScanPoolDto ScanPool { get; set; }
}
