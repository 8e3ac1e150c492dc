using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The UpdateScan event.
/// </summary>
[Serializable]
internal sealed class UpdateScanEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan to update.
    /// </summary>
    public required UpdateScanDto Scan { get; set; }
}
