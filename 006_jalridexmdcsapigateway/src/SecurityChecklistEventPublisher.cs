/*
 * Sends three request/response events over the event bus for a storage's security checklist:
 * verify it, switch its activation on or off, and enable all of its items. Each method returns the
 * RpcResponse that PublishRpc yields. Each throws OperationCanceledException if the token is
 * already cancelled before it publishes, then passes the same token to PublishRpc, so cancellation
 * during the call is handled by the bus. The storage id and flag are copied into the event
 * unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.eventbus;

// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    internal sealed class SecurityChecklistEventPublisher : ISecurityChecklistEventPublisher
    {
        private readonly IEventBusService _eventBusService;
        
        public SecurityChecklistEventPublisher(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new System.ArgumentNullException(nameof(eventBusService));
        }

        public async Task<RpcResponse>
            PublishVerifySecurityChecklistRpcEvent(string storageId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            RpcResponse result = await _eventBusService
                .PublishRpc<RpcResponse>(new VerifySecurityChecklistRpcEvent
                {
                    StorageId = storageId,
                }, cancellationToken)
                .ConfigureAwait(false);
            return result;
        }

        public async Task<RpcResponse> PublishUpdateSecurityChecklistActivationRpcEvent(string storageId, bool isEnabled,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // IsEnabled carries the requested activation state for the checklist of the given
            // storage.
            RpcResponse result = await _eventBusService
                .PublishRpc<RpcResponse>(new UpdateSecurityChecklistActivationRpcEvent
                {
                    StorageId = storageId,
                    IsEnabled = isEnabled,
                }, cancellationToken)
                .ConfigureAwait(false);
            return result;
        }

        public async Task<RpcResponse> PublishEnableAllSecurityChecklistItemsRpcEvent(string storageId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            RpcResponse result = await _eventBusService
                .PublishRpc<RpcResponse>(new EnableAllSecurityChecklistItemsRpcEvent
                {
                    StorageId = storageId,
                }, cancellationToken)
                .ConfigureAwait(false);
            return result;
        }
    }
}
