/*
 * RPC reply to a connection test, where the init-only storage message may be null.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages;

public sealed class TestingStorageConnectionRpcResponse : RpcResponse
{
    public StorageMessage? StorageMessage { get; init; }
}
