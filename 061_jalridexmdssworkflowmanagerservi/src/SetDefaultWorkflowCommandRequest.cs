/*
 * Carries the id of the workflow to make default, plus the inherited logging fields.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class SetDefaultWorkflowCommandRequest : LogRequest, IRequest<SetDefaultWorkflowCommandResponse>
{
    internal required string WorkflowId { get; init; }
}
