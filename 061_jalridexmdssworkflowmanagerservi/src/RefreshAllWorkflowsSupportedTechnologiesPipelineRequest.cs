/*
 * Request with no data that asks for the supported-technologies refresh of all Inspection
 * workflows.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification="We do not have unit tests for Requests")]
[Serializable]
internal sealed class RefreshAllWorkflowsSupportedTechnologiesPipelineRequest : IRequest<RefreshAllWorkflowsSupportedTechnologiesPipelineResponse>
{
}
