using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to add a scan pool.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class AddScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan pool to add.
    /// </summary>
    public required AddScanPoolDto ScanPool { get; set; }
}
