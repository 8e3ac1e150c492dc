using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The add remediation event.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class AddRemediationEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Information about the remediation to add.
    /// </summary>
    public required AddRemediationDto AddRemediationDto { get; set; }
}
