/*
 * Pipeline result: handler result, message and key, plus the workflow with refreshed technologies
 * when successful.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RefreshWorkflowSupportedTechnologiesPipelineResponse : HandlerResponse
{
    public WorkflowDto? Workflow { get; init; }
}
