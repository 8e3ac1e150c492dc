using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to delete a scan instance.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class DeleteScanInstanceEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan instance to delete.
    /// </summary>
    public required string ScanInstanceId { get; set; }
}
