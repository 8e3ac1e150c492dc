/*
 * Scan instance validation response; it adds nothing to HandlerResponse, whose result, key and
 * message carry the outcome.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class ScanInstanceValidatorResponse : HandlerResponse
{
}
