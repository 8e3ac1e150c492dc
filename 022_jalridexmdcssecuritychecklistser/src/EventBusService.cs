/*
 * Wraps the shared event bus so the checklist service can subscribe, by event name, to storage
 * lifecycle events and to checklist commands. The constructor creates the bus synchronously before
 * the base class receives the factory, so the bus exists before any Subscribe method runs. Four
 * subscriptions are RPC style, where the handler returns an RpcResponse to the sender.
 * StorageDeleted is a plain subscription whose handler returns nothing.
 */
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.security.checklist.service
{
    /// <summary>
    /// Each method registers a single callback for one event; the callback's signature fixes
    /// whether the event expects a reply.
    /// </summary>
    public interface IEventBusService
    {
        Task SubscribeToStorageAdded(Func<StorageAddedEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
        Task SubscribeToStorageDeleted(Func<StorageDeletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
        Task SubscribeToVerifySecurityChecklist(Func<VerifySecurityChecklistRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
        Task SubscribeToUpdateSecurityChecklistActivation(Func<UpdateSecurityChecklistActivationRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
        Task SubscribeToEnableAllSecurityChecklistItems(Func<EnableAllSecurityChecklistItemsRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    }

    public sealed class EventBusService : EventBusServiceBase, IEventBusService
    {
        /// <summary>
        /// Only this setting name is passed into EventBusConfig, not a prefetch number.
        /// </summary>
        private const string RabbitSecurityChecklistPrefetchCount = "RABBITMQ_SECURITYCHECKLIST_PREFETCH_COUNT";
        public EventBusService(IEventBusFactory eventBusFactory) : base(CreateBus(eventBusFactory, RabbitSecurityChecklistPrefetchCount)) { }

        private static IEventBusFactory CreateBus(IEventBusFactory eventBusFactory, string prefetchCountSetting)
        {
            // A constructor cannot await, so creation blocks here; GetResult rethrows a creation
            // failure directly, and the service is then never constructed.
            eventBusFactory.CreateEventBus(new EventBusConfig(prefetchCountSetting)).GetAwaiter().GetResult();
            return eventBusFactory;
        }

        public async Task SubscribeToStorageAdded(Func<StorageAddedEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The event name string selects the subscription options; the other Subscribe methods
            // differ only in this name and in the event type.
            var options = Events.GetOptions("StorageAdded");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToStorageDeleted(Func<StorageDeletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var options = Events.GetOptions("StorageDeleted");
            // Uses Subscribe rather than SubscribeRpc because this callback returns a plain Task
            // with no RpcResponse.
            await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToVerifySecurityChecklist(Func<VerifySecurityChecklistRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var options = Events.GetOptions("VerifySecurityChecklist");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToUpdateSecurityChecklistActivation(Func<UpdateSecurityChecklistActivationRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var options = Events.GetOptions("UpdateSecurityChecklistActivation");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToEnableAllSecurityChecklistItems(Func<EnableAllSecurityChecklistItemsRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var options = Events.GetOptions("EnableAllSecurityChecklistItems");
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }
    }
}
