using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to support the "Stop scan" operation.
/// </summary>
[Serializable]
internal sealed class StopScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// ID of the scan to stop.
    /// </summary>
    public required string ScanId { get; set; }
}
