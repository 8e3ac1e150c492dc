/*
 * Log-message event carrying a required UpdateScanDto, paired with an RpcResponse subtype that
 * adds no members.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class UpdateScanEvent : EventBusInternalLogMessage
{
    public required UpdateScanDto Scan { get; set; }
}

public sealed class UpdateScanRpcResponse : RpcResponse;
