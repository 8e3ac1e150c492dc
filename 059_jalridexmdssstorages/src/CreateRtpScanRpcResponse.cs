/*
 * RPC reply to scan creation, where ScanId may be null.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class CreateRtpScanRpcResponse : RpcResponse
{
    public string? ScanId { get; set; }
}
