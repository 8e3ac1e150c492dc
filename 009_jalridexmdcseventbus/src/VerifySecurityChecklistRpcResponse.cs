/*
 * Adds no members. It carries only the inherited result, key and message.
 */
namespace jalridex.mdcs.eventbus
{
    public sealed class VerifySecurityChecklistRpcResponse : RpcResponse
    {
    }
}
