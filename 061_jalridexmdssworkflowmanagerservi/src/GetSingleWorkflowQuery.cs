/*
 * Request and response shapes for fetching one workflow through MediatR. The request holds an
 * optional filter that selects a workflow by id, by default or by first. The response carries the
 * converted workflow.
 */
namespace jalridex.mdss.workflowmanager.service;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class GetSingleWorkflowQueryRequest : IRequest<GetSingleWorkflowQueryResponse>
{
    internal SingleWorkflowFilter? SingleWorkflowFilter
    { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class GetSingleWorkflowQueryResponse : HandlerResponse
{
    internal WorkflowDto Workflow
    { get; init; } = null!;
}
