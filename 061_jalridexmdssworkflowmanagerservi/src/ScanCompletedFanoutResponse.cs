/*
 * RpcResponse subtype that adds no members and has no Serializable attribute.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanCompletedFanoutResponse : RpcResponse
{
}
