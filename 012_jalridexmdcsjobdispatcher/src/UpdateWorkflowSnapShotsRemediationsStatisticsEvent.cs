/*
 * Event carrying a required dictionary that maps string keys to
 * RemediationsStatisticsProjectionDto values.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

public sealed class UpdateWorkflowSnapShotsRemediationsStatisticsEvent : EventBusInternalMessage
{
    public required Dictionary<string, RemediationsStatisticsProjectionDto> RemediationsStatisticsProjections { get; set; }
}
