/*
 * RPC response types for scheduled-scan calls. The query response's ScheduledScans is init-only
 * and not required, so it can only be set in an object initializer.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
internal sealed class DeleteScheduledScanRpcResponse : RpcResponse
{
}

internal sealed class GetScheduledScanQueryEventRpcResponse : RpcResponse
{
    public IEnumerable<ScheduledScanDto> ScheduledScans { get; init; }
}

[Serializable]
internal sealed class RemoveScansFromSchedulerRpcResponse : RpcResponse
{
}
