using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The delete remediation event
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class DeleteRemediationEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// ID of the remediation to delete.
    /// </summary>
    public required string RemediationId { get; set; }
}
