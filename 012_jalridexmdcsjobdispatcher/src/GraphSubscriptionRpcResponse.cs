/*
 * RPC reply type that adds no members to RpcResponse.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class GraphSubscriptionRpcResponse : RpcResponse;
