/*
 * Result of a remediation lookup; the shown handler sets RemediationDtos only on Ok responses, so
 * it stays null on failures.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
    sealed class GetRemediationsQueryResponse : jalridex.mdcs.common.HandlerResponse
    {
        internal IEnumerable<RemediationDto>? RemediationDtos { get; init; }
    }
}
