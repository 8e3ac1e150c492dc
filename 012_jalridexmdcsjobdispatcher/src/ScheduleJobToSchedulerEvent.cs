/*
 * Event whose only data is the required ID of a scan schedule.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class ScheduleJobToSchedulerEvent : EventBusInternalMessage
{
    public required string ScanScheduleId { get; set; }
}
