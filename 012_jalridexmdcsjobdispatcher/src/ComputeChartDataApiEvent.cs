/*
 * Event-bus message carrying only the required storage id for chart computation.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class ComputeChartDataApiEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
}
