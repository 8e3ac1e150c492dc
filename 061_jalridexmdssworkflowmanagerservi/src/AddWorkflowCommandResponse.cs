/*
 * The add-workflow result, whose WorkflowId the handler sets only after a successful insert.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service
{
    internal sealed class AddWorkflowCommandResponse : HandlerResponse
    {
        internal string? WorkflowId { get; init; }

    }
}
