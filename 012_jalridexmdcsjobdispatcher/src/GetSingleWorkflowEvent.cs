/*
 * Request event carrying a required SingleWorkflowFilter as its only data.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class GetSingleWorkflowEvent : EventBusInternalMessage
{
    public required SingleWorkflowFilter SingleWorkflowFilter { get; set; }
}
