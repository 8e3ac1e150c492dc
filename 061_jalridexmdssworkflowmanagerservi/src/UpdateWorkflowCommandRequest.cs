/*
 * MediatR request naming the workflow to update by Id and carrying the partial changes, plus the
 * LogRequest data used for logging.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification="We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdateWorkflowCommandRequest : LogRequest, IRequest<UpdateWorkflowCommandResponse>
{
    internal required string Id { get; init; }
    internal required UpdateWorkflowDto Workflow { get; init; }
}
