using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event data published to the event bus when the report for a scan is generated.
/// </summary>
[Serializable]
public sealed class ReportGeneratedEvent : EventBusInternalMessage
{
    /// <summary>
    /// The ID of the scan for which the report was generated.
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// The type of the scan for which the report was generated.
    /// </summary>
    public required ScanType ScanType { get; set; }
}
