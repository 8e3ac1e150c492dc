/*
 * Connects the OneDrive discovery service to the message bus. The Subscribe methods attach
 * callbacks to queues for discovery requests, scan stops, connection tests, download-information
 * requests, telemetry changes and delta changes. The Publish methods send discovery results back
 * out. Every method builds an EventBusOptions from DiscoveryEvents or ScanEvents helpers and hands
 * it to the inherited EventBus. Request-reply subscriptions use SubscribeRpc, whose callbacks
 * return a response object; the rest use Subscribe and return only a Task.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.onedrive.service
{
    internal sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
    {
        /// <summary>
        /// Passes the base the name of the prefetch setting, not a count; turning that name into a
        /// number is left to EventBusServiceBase.
        /// </summary>
        public EventBusService(IEventBusFactory eventBusFactory)
            : base(eventBusFactory, RabbitOneDriveDiscoveryPrefetchCount)
        {
        }

        public async Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The enum member name forms the suffix, so GraphSdk gives queue
            // request_discovery_GraphSdk_queue and routing key request_discovery_GraphSdk;
            // renaming the enum member changes the names this service listens on.
            string queueSuffix = StorageProtocolType.GraphSdk.ToString();
            string queueName = $"request_discovery_{queueSuffix}_queue";
            string routingKey = $"request_discovery_{queueSuffix}";

            // The routing key has to match the one senders use on the discovery_storage_discovery
            // exchange for requests to reach this queue.
            EventBusOptions eventOptions = DiscoveryEvents.GetDirectEventBusOptions(queueName, "discovery_storage_discovery", routingKey);
            await EventBus.Subscribe(eventOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The queue name stop_onedrive_discovery keeps this service's scan-stopped binding
            // apart from any other consumer's.
            EventBusOptions eventOptions = ScanEvents.GetScanStoppedFanoutEventOptions(StopOneDriveDiscoveryQueueName);
            await EventBus.Subscribe(eventOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToRequestTestStorageConnectionEvent(Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Same naming scheme: queue request_test_storage_connection_GraphSdk_queue with key
            // request_test_storage_connection_GraphSdk.
            string queueSuffix = StorageProtocolType.GraphSdk.ToString();
            string queueName = $"request_test_storage_connection_{queueSuffix}_queue";
            string routingKey = $"request_test_storage_connection_{queueSuffix}";

            EventBusOptions eventOptions = DiscoveryEvents.GetDirectEventBusOptions(queueName, "discovery_storage_discovery", routingKey);
            // SubscribeRpc is needed because the callback returns a StorageValidationRpcResponse
            // for the caller.
            await EventBus.SubscribeRpc(eventOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Gives request_object_download_GraphSdk_queue and key
            // request_object_download_GraphSdk, on the same exchange as the other storage
            // requests.
            string queueSuffix = StorageProtocolType.GraphSdk.ToString();
            string queueName = $"request_object_download_{queueSuffix}_queue";
            string routingKey = $"request_object_download_{queueSuffix}";

            EventBusOptions eventOptions = DiscoveryEvents.GetDirectEventBusOptions(queueName, "discovery_storage_discovery", routingKey);
            await EventBus.SubscribeRpc(eventOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            var options = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_onedrive_discovery");
            await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }


        public async Task SubscribeToProcessDeltaChangesRpcEvent(Func<ProcessDeltaChangesRpcEvent, CancellationToken, Task<ProcessDeltaChangesRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Queue and routing come wholly from DiscoveryEvents.GetOptions for the
            // ProcessDeltaChanges key, not from the GraphSdk naming scheme above.
            await EventBus.SubscribeRpc(DiscoveryEvents.GetOptions(DiscoveryEvents.ProcessDeltaChanges), callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // DiscoveryRequestFinishedHandler calls this once per subfolder to queue each
            // follow-up scan under the StartDiscoveryEvent options.
            EventBusOptions eventOptions = DiscoveryEvents.GetOptions("StartDiscoveryEvent");
            await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            EventBusOptions eventOptions = DiscoveryEvents.GetOptions("DiscoveryRequestFinishedEvent");
            await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The message carries the object record and download details built by
            // ObjectDiscoveredHandler.
            EventBusOptions eventOptions = DiscoveryEvents.GetOptions("ObjectDiscoveryFinishedEvent");
            await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            EventBusOptions eventOptions = DiscoveryEvents.GetOptions("ObjectDiscoveryFailedEvent");
            await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Setting name handed to the base constructor.
        /// </summary>
        private const string RabbitOneDriveDiscoveryPrefetchCount = "RABBITMQ_ONEDRIVE_DISCOVERY_PREFETCH_COUNT";
        private const string StopOneDriveDiscoveryQueueName = "stop_onedrive_discovery";
    }
}
