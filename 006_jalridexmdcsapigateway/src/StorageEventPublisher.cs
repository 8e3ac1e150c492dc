/*
 * Announces storage additions and deletions on the event bus. An addition goes through PublishRpc
 * and waits for the RpcResponse, which is then discarded; a deletion uses plain Publish. Neither
 * method checks the token itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.eventbus;

// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    internal sealed class StorageEventPublisher : IStorageEventPublisher
    {
        private readonly IEventBusService _eventBusService;

        public StorageEventPublisher(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task PublishStorageAddedEvent(string storageId, CancellationToken cancellationToken)
        {
            // The awaited task completes only once the RpcResponse arrives, so a caller of this
            // method waits for the reply without seeing its contents.
            await _eventBusService.PublishRpc<RpcResponse>(new StorageAddedEvent
            {
                StorageId = storageId
            }, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishStorageDeletedEvent(string storageId, CancellationToken cancellationToken)
        {
            await _eventBusService.Publish(new StorageDeletedEvent
            {
                StorageId = storageId
            }, cancellationToken).ConfigureAwait(false);
        }
    }
}
