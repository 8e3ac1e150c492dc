/*
 * Request sent through MediatR asking to refresh the supported technologies of the workflow
 * identified by WorkflowId.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class RefreshWorkflowSupportedTechnologiesPipelineRequest : IRequest<RefreshWorkflowSupportedTechnologiesPipelineResponse>
{
    internal required string WorkflowId { get; init; }
}
