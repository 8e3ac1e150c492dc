/*
 * RPC reply to storage creation, where the created storage message is nullable.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class CreateStorageRpcResponse : RpcResponse
{
    public StorageMessage? StorageMessage { get; set; }
}
