/*
 * Binds Azure Blob discovery to the shared event bus by naming the queues this service listens on
 * and the options it publishes under. Each direct subscription goes to the
 * discovery_storage_discovery exchange with a routing key built from a purpose prefix and
 * StorageProtocolType.AzureBlobSdk, and a queue named after that same key plus _queue. Scan stops
 * and telemetry reconfiguration use fanout options with fixed queue names instead. Publishing
 * looks up options by the event type's name. The bus comes from the base class, which receives the
 * factory and the prefetch setting key.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.discovery;

// ReSharper disable SuggestBaseTypeForParameter

namespace jalridex.mdss.discovery.azureblob.service
{
    public sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
    {
        /// <summary>
        /// Only a setting key, not a count; it is passed to the base constructor together with the
        /// factory.
        /// </summary>
        private const string RabbitAzureBlobDiscoveryPrefetchCount = "RABBITMQ_AZUREBLOB_DISCOVERY_PREFETCH_COUNT";
        /// <summary>
        /// Fixed queue name for the scan-stopped fanout subscription.
        /// </summary>
        private const string StopAzureBlobDiscoveryQueueName = "stop_azureblob_discovery";

        public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory,
            RabbitAzureBlobDiscoveryPrefetchCount)
        {
        }

        /// <summary>
        /// Plain subscription: the callback returns no response, unlike the RPC subscriptions
        /// below.
        /// </summary>
        public async Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent,
            CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Queue and routing key share one string and the queue only gets _queue appended, so
            // changing this prefix changes both the binding key and the queue name.
            var queueName =
                $"request_discovery_{StorageProtocolType.AzureBlobSdk}";
            var routingKey =
                $"request_discovery_{StorageProtocolType.AzureBlobSdk}";
            var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{queueName}_queue",
                "discovery_storage_discovery", routingKey);
            await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// SubscribeRpc is used because the callback returns an RpcResponse that goes back to the
        /// requester.
        /// </summary>
        public async Task SubscribeToRequestObjectDiscoveryEvent(
            Func<RequestObjectDiscoveryRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var queueName =
                $"request_object_discovery_{StorageProtocolType.AzureBlobSdk}";
            var routingKey =
                $"request_object_discovery_{StorageProtocolType.AzureBlobSdk}";
            var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{queueName}_queue",
                "discovery_storage_discovery", routingKey);
            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, 
            CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Fanout options take only a queue name, so no routing key is built here.
            var eventBusOptions = ScanEvents.GetScanStoppedFanoutEventOptions(StopAzureBlobDiscoveryQueueName);
            await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Validates storage connectivity; the reply type is StorageValidationRpcResponse rather
        /// than a plain RpcResponse.
        /// </summary>
        public async Task SubscribeToRequestTestStorageConnectionEvent(
            Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> 
                callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var queueName =
                $"request_test_storage_connection_{StorageProtocolType.AzureBlobSdk}";
            var routingKey =
                $"request_test_storage_connection_{StorageProtocolType.AzureBlobSdk}";
            var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{queueName}_queue",
                "discovery_storage_discovery", routingKey);
            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same naming pattern under the request_object_download prefix; the reply carries
        /// generated download information.
        /// </summary>
        public async Task SubscribeToDownloadObjectInformationRpcEvent(
            Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken,
                Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var queueName =
                $"request_object_download_{StorageProtocolType.AzureBlobSdk}";
            var routingKey =
                $"request_object_download_{StorageProtocolType.AzureBlobSdk}";
            var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{queueName}_queue",
                "discovery_storage_discovery", routingKey);
            await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// DiscoveryRequestFinishedHandler calls this once per subfolder; options are found by the
        /// StartDiscoveryEvent type name, so renaming that type changes the lookup.
        /// </summary>
        public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var eventBusOptions = DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent));
            await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Options are looked up by the DiscoveryRequestFinishedEvent type name, as in the other
        /// publish methods.
        /// </summary>
        public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var eventBusOptions = DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent));
            await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message,
            ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only the message is published; the options come from the event type's name alone.
            var eventBusOptions = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent));
            await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Publishes a failure notice under options keyed by the ObjectDiscoveryFailedEvent
            // type name.
            var eventBusOptions = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFailedEvent));
            await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Telemetry reconfiguration has its own fixed fanout queue, separate from the
            // scan-stop queue.
            var eventBusOptions = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_azureblob_discovery");
            await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }
    }
}
