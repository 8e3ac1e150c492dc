using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to delete a scan pool.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class DeleteScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan pool to delete.
    /// </summary>
    public required string ScanPoolId { get; set; }
}
