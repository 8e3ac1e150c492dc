/*
 * Serializable result of an on-demand scan by file ids, with only the base response fields.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class OnDemandScanCommandResponse : HandlerResponse
{
}
