/*
 * Sends security checklist requests as RPC events keyed by storage id: verify, set activation with
 * an isEnabled flag, and enable all items. Each awaits and returns an RpcResponse.
 */
using System.Threading.Tasks;
using System.Threading;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway
{
    public interface ISecurityChecklistEventPublisher
    {
        Task<RpcResponse> PublishVerifySecurityChecklistRpcEvent(string storageId, CancellationToken cancellationToken = default);
        Task<RpcResponse> PublishUpdateSecurityChecklistActivationRpcEvent(string storageId, bool isEnabled, CancellationToken cancellationToken = default);
        Task<RpcResponse> PublishEnableAllSecurityChecklistItemsRpcEvent(string storageId, CancellationToken cancellationToken = default);
    }
}
