using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The get remediations event
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class GetRemediationsEvent : EventBusInternalMessage
{
    /// <summary>
    /// Determines which query type to call
    /// </summary>
    public GetRemediationQueryType QueryType { get; set; }

    /// <summary>
    /// Value of the workflow id to find the remediation for.
    /// </summary>
    public string? WorkflowId { get; set; }

    /// <summary>
    /// ID of the remediations to retrieve.
    /// </summary>
    public IEnumerable<string>? Ids { get; set; }
}
