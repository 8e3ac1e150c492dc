/*
 * Event whose only data is the required ID of a scan.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class ScanReadyForExternalProcessingEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }
}
