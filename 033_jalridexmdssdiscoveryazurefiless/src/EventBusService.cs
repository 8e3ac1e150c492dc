using jalridex.mdss.eventbus.common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.azurefiles.service
{
    /// <summary>
    /// Class representing a service that handles event bus related events.
    /// </summary>
    public sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
    {
        /// <summary>
        /// Name of the setting the base class reads to set how many messages this consumer
        /// prefetches.
        /// </summary>
        private const string RabbitAzureFilesDiscoveryPrefetchCount = "RABBITMQ_AZUREFILES_DISCOVERY_PREFETCH_COUNT";
        /// <summary>
        /// This service has its own queue on the scan stopped fanout, so it gets every stop event
        /// and is not sharing stop events with other consumers.
        /// </summary>
        private const string StopAzureFilesDiscoveryQueueName = "stop_azurefiles_discovery";
        private const string ReconfigureTelemetryAzureFilesDiscoveryQueueName = "reconfigure_telemetry_azurefiles_discovery";

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="eventBusFactory">A <see cref="IEventBusFactory"/> instance.</param>
        public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory, RabbitAzureFilesDiscoveryPrefetchCount)
        {
        }

        /// <summary>
        /// Subscribes to the request discovery event.
        /// </summary>
        /// <param name="callbackFunction">The method that should be called when the event is received.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The routing key has the protocol name appended, so only Azure Files requests arrive
            // here, for example request_discovery_AzureFilesStorage.
            var routingKey =
                "request_discovery_" + StorageProtocolType.AzureFilesSdk.ToString();
            // Queue name is the routing key plus "_queue" on the shared direct exchange, giving
            // each protocol and request kind its own queue.
            var options = DiscoveryEvents.GetDirectEventBusOptions(routingKey + "_queue",
                "discovery_storage_discovery", routingKey);
            await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Method used to subscribe to the scan stopped event.
        /// </summary>
        /// <param name="callbackFunction">The method that should be called when the event is received.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Fanout options bind the named queue to every scan stopped publication, whatever the
            // routing key.
            var options = ScanEvents.GetScanStoppedFanoutEventOptions(StopAzureFilesDiscoveryQueueName);
            await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            var options = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryAzureFilesDiscoveryQueueName);
            await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribes to the test storage connection rpc event.
        /// </summary>
        /// <param name="callbackFunction">The method that should be called when the event is received.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task SubscribeToRequestTestStorageConnectionEvent(Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var routingKey = 
                "request_test_storage_connection_" + StorageProtocolType.AzureFilesSdk.ToString();
            var options = DiscoveryEvents.GetDirectEventBusOptions(routingKey + "_queue",
                "discovery_storage_discovery", routingKey);
            
            // RPC subscriptions send the callback's return value back to the requester as the
            // response.
            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribes to the object download rpc event.
        /// </summary>
        /// <param name="callbackFunction">The method that should be called when the event is received.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task SubscribeToDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var routingKey =
                "request_object_download_" + StorageProtocolType.AzureFilesSdk.ToString();
            var options = DiscoveryEvents.GetDirectEventBusOptions(routingKey + "_queue",
                "discovery_storage_discovery", routingKey);

            await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes the start discovery event
        /// </summary>
        /// <param name="message">The start discovery event</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>

    public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The event name picks the publish options, so renaming the event type changes where
            // the message is routed.
            var options = DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes the discovery request finished event.
        /// </summary>
        /// <param name="message">A <see cref="DiscoveryRequestFinishedEvent"/> instance.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes the object discovery finished event.
        /// </summary>
        /// <param name="message">A <see cref="ObjectDiscoveredEvent"/> instance.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Publishes the object discovery faild event.
        /// </summary>
        /// <param name="message">A <see cref="ObjectDiscoveryFailedEvent"/> instance.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFailedEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }
    }
}
