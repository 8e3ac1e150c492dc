/*
 * Carries the id of the workflow to delete, plus the inherited logging fields that the delete
 * handler passes to the log.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteWorkflowCommandRequest : LogRequest, IRequest<DeleteWorkflowCommandResponse>
{
    internal required string WorkflowId { get; init; }
}
