/*
 * Request and response shapes for fetching several workflows through MediatR. The request carries
 * an optional filter and an export flag. The response carries the converted workflow list
 * alongside the shared handler result fields.
 */
namespace jalridex.mdss.workflowmanager.service;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
internal sealed class GetMultipleWorkflowRequest : IRequest<GetMultipleWorkflowResponse>
{
    internal MultipleWorkflowsFilter? MultipleWorkflowsFilter
    { get; init; }

    /// <summary>
    /// When true, the handler rewrites move and copy remediation configurations with decrypted
    /// credentials before conversion.
    /// </summary>
    internal bool IsExport
    { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class GetMultipleWorkflowResponse : HandlerResponse
{
    internal IEnumerable<WorkflowDto> Workflows
    { get; init; } = null!;
}
