/*
 * Event pairing the required ID of a scan with a required ScanningState.
 */
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class ScanCompletedEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }

    public required ScanningState ScanningState { get; set; }
}
