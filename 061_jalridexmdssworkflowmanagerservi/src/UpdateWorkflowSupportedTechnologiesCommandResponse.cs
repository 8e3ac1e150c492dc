/*
 * Response of the supported-technologies update, carrying only the HandlerResponse result fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification="We do not have unit tests for Responses")]
[Serializable]
internal sealed class UpdateWorkflowSupportedTechnologiesCommandResponse : HandlerResponse
{
}
