/*
 * Response for the all-workflows refresh, carrying only the HandlerResponse result, key, message
 * and parameters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification="We do not have unit tests for Responses")]
[Serializable]
internal sealed class RefreshAllWorkflowsSupportedTechnologiesPipelineResponse : HandlerResponse
{
}
