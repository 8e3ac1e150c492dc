/*
 * Event-bus message carrying a scan, its storage, and a required flag saying whether entries
 * should also be deleted.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.events;

public sealed class DeleteEmptyFoldersEvent : EventBusInternalMessage
{
    public required ScanDto Scan { get; set; }
    public required NewStorage Storage { get; set; }
    public required bool ShouldDeleteEntries { get; set; }
}
