/*
 * RPC reply to credential validation, with an init-only, nullable credentials string.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages;

public sealed class ValidateCredentialsRpcResponse : RpcResponse
{
    public string? Credentials { get; init; }
}
