/*
 * Wraps the event bus. Publish completes with no payload, whereas PublishRpc yields a typed reply
 * that must derive from RpcResponse and have a parameterless constructor. A separate method
 * registers an asynchronous callback that runs on revert-encrypted-file completion events.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.api.gateway
{
    internal interface IEventBusService
    {
        Task Publish(EventBusInternalMessage message, CancellationToken cancellationToken = default);

        Task<TR> PublishRpc<TR>(EventBusInternalMessage message, CancellationToken cancellationToken = default) where TR : RpcResponse, new();

        Task SubscribeToRevertEncryptedFileCompleteEvent(
            Func<RevertEncryptedFileCompleteEvent, CancellationToken, Task> callBackFunction, CancellationToken cancellationToken = default);
    }
}
