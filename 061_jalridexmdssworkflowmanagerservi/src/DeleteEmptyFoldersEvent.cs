using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The delete empty folders event.
/// </summary>
public sealed class DeleteEmptyFoldersEvent : EventBusInternalMessage
{
    /// <summary>
    /// The scan information to find empty folders.
    /// </summary>
    public required ScanDto Scan { get; set; }

    /// <summary>
    /// The storage
    /// </summary>
    public required NewStorage Storage { get; set; }

    /// <summary>
    /// Determines whether the delete should occur based on the entries list.
    /// </summary>
    public required bool ShouldDeleteEntries { get; set; }
}
