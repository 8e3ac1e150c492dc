/*
 * Event-bus log message carrying a required AddWorkflowDto as the only data it holds.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class AddWorkflowEvent : EventBusInternalLogMessage
{
    public required AddWorkflowDto Workflow { get; set; }
}
