/*
 * RPC reply to an edit; UpdatedStorage may be null, so callers must check it.
 */
using jalridex.mdss.eventbus.common;
using System;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class EditStorageRpcResponse : RpcResponse
{
    public StorageMessage? UpdatedStorage { get; set; }
}
