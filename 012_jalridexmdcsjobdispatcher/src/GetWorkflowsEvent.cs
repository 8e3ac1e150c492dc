/*
 * Workflow list request whose get-only filter starts empty, so ScanPoolId stays null until a
 * caller sets it on that filter.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;
[Serializable]
internal class GetWorkflowsEvent : EventBusInternalMessage
{
    public MultipleWorkflowsFilter MultipleWorkflowsFilter { get; } = new MultipleWorkflowsFilter();
}

[Serializable]
internal sealed class MultipleWorkflowsFilter
{
    public string? ScanPoolId { get; set; }
}
