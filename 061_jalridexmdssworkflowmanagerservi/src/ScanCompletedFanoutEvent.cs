using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event data published to the event bus when a scan has completed.
/// </summary>
[Serializable]
internal sealed class ScanCompletedFanoutEvent : EventBusInternalMessage
{
    /// <summary>
    /// The ID of the scan that has completed.
    /// </summary>
    public required string ScanId { get; set; }
}
