using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The update remediation event
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class UpdateRemediationEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// ID of the remediation to update.
    /// </summary>
    public required string RemediationId { get; set; }

    /// <summary>
    /// Information required to perform an update on this remediation.
    /// </summary>
    public required UpdateRemediationDto UpdateRemediationDto { get; set; }
}
