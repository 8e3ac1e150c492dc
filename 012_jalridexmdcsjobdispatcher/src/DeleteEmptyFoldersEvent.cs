/*
 * Event-bus message carrying a scan, a storage and a delete-entries flag, plus an RPC response
 * type that adds no members.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

public sealed class DeleteEmptyFoldersEvent : EventBusInternalMessage
{
    public required ScanDto Scan { get; set; }
    public required NewStorage Storage { get; set; }
    public required bool ShouldDeleteEntries { get; set; }
}

public sealed class DeleteEmptyFoldersRpcResponse : RpcResponse
{
}
