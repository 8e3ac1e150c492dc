/*
 * Connects the Google Cloud discovery service to the event bus. It subscribes to discovery
 * requests, scan stops, connection-test and download-information RPCs, and telemetry
 * reconfiguration, and it publishes start, finished and failed discovery events. Direct queue and
 * routing names are built from the GoogleCloudSdk protocol value, so this protocol gets its own
 * queues under the shared "discovery_storage_discovery" argument. Publishers look up their options
 * by the event type's name.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
    {
        /// <summary>
        /// This is the name of the prefetch setting, not its value; the base class receives it
        /// together with the factory.
        /// </summary>
        private const string RabbitGoogleCloudDiscoveryPrefetchCount = "RABBITMQ_GOOGLECLOUD_DISCOVERY_PREFETCH_COUNT";
        /// <summary>
        /// Fanout delivers a copy to every bound queue, so this service's own queue name lets it
        /// receive scan stops alongside other services.
        /// </summary>
        private const string StopGoogleCloudDiscoveryQueueName = "stop_googlecloud_discovery";
        private const string ReconfigureTelemetryGoogleCloudDiscoveryQueueName = "reconfigure_telemetry_googlecloud_discovery";
        
        public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory, RabbitGoogleCloudDiscoveryPrefetchCount)
        {
        }

        public async Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The enum's member name is interpolated, giving the routing name
            // "request_discovery_GoogleCloudSdk" and the queue
            // "request_discovery_GoogleCloudSdk_queue"; renaming the enum member would change
            // both.
            var eventName = $"request_discovery_{StorageProtocolType.GoogleCloudSdk}";
            var directEventOptions = DiscoveryEvents.GetDirectEventBusOptions(eventName + "_queue",
                "discovery_storage_discovery", eventName);
            await EventBus.Subscribe(directEventOptions, callbackFunction, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var fanoutEventOptions = ScanEvents.GetScanStoppedFanoutEventOptions(StopGoogleCloudDiscoveryQueueName);
            await EventBus.Subscribe(fanoutEventOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// This is an RPC subscription: the callback returns a StorageValidationRpcResponse as its
        /// result, unlike the plain subscriptions whose callbacks return only a Task.
        /// </summary>
        public async Task SubscribeToRequestTestStorageConnectionEvent(Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var eventName = $"request_test_storage_connection_{StorageProtocolType.GoogleCloudSdk}";
            var directEventOptions = DiscoveryEvents.GetDirectEventBusOptions(eventName + "_queue",
                "discovery_storage_discovery", eventName);
            await EventBus.SubscribeRpc(directEventOptions, callbackFunction, cancellationToken)
                .ConfigureAwait(false);
        }

        public async Task SubscribeToDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Same naming pattern as above, for example
            // "request_object_download_GoogleCloudSdk_queue".
            var eventName = $"request_object_download_{StorageProtocolType.GoogleCloudSdk}";
            var directEventOptions = DiscoveryEvents.GetDirectEventBusOptions(eventName + "_queue",
                "discovery_storage_discovery", eventName);
            await EventBus.SubscribeRpc(directEventOptions, callbackFunction, cancellationToken)
                .ConfigureAwait(false);
        }
        
        /// <summary>
        /// Unlike the other members, this method does not check the token before subscribing; the
        /// token is still passed on to Subscribe.
        /// </summary>
        public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
        {
            var options = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryGoogleCloudDiscoveryQueueName);
            await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
        }


        public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Options are keyed by the event type's name, so renaming the event class changes
            // which options are used.
            var options = DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var options = DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The message is published with options keyed by its type name.
            var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Failed events use their own options key, separate from the finished events.
            var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFailedEvent));
            await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
        }
    }
}
