using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response for getting remediations.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class GetRemediationsResponse : RpcResponse
{
    /// <summary>
    /// A list of remediations retrieved from the query.
    /// </summary>
    public IEnumerable<RemediationDto>? Entries { get; set; }
}
