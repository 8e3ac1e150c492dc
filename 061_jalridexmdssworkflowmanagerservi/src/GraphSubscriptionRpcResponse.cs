/*
 * Adds no members to RpcResponse, so replies carry only its base fields.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class GraphSubscriptionRpcResponse : RpcResponse
{
}
