/*
 * Log-message event naming, by its ID, the workflow to delete.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class DeleteWorkflowEvent : EventBusInternalLogMessage
{
    public required string WorkflowId { get; set; }
}
