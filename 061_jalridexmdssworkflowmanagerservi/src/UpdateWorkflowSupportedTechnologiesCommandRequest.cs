/*
 * MediatR request naming a workflow by WorkflowId and the supported technologies that replace its
 * current value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification="We do not have unit tests for Requests")]
[Serializable]
internal sealed class UpdateWorkflowSupportedTechnologiesCommandRequest : IRequest<UpdateWorkflowSupportedTechnologiesCommandResponse>
{
    public required string WorkflowId { get; init; }
    public required WorkflowSupportedTechnologies SupportedTechnologies { get; init; }
}
