/*
 * RPC reply to a uniqueness check, where IsUnique is false unless set.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class VerifyStorageUniquenessRpcResponse : RpcResponse
{
    public bool IsUnique { get; set; }
}
