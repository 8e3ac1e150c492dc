/*
 * Adds nothing to HandlerResponse; the separate type lets MediatR pair it with the scan-start
 * validation request.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class WorkflowScanStartValidatorResponse : HandlerResponse
{
}
