/*
 * RPC reply holding a nullable deleted count, so an absent value stays distinct from a count of
 * zero.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

internal class DeleteRefreshTokenRpcResponse : RpcResponse
{
    public long? DeletedCount { get; set; }
}
