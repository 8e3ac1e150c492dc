using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

/// <summary>
/// The reply to VerifySecurityChecklistRpcEvent: the base result and message fields only.
/// </summary>
public sealed class VerifySecurityChecklistRpcResponse : RpcResponse
{
}
