/*
 * Update request for a scheduled scan: a required ID plus a ScheduledScanDto and
 * UpdateScheduledScanParameters, neither of them required.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class UpdateScheduledScanEvent : EventBusInternalMessage
{
    public required string ScheduledScanId { get; set; }
    public ScheduledScanDto ScheduledScanDto { get; set; }
    public UpdateScheduledScanParameters UpdateParameters { get; set; }
}
