/*
 * Binds the Amazon SDK discovery worker to the message bus. Subscription methods register
 * callbacks on queues whose routing keys end with the AwsSdk protocol value, and each queue is
 * named after its key. Publish methods send discovery events under options looked up by event
 * name. The bus itself comes from the base class, which also receives the prefetch setting name.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.amazonsdk.service;

public sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
{
    /// <summary>
    /// The name of a setting handed to the base class for the prefetch count, not a count itself.
    /// </summary>
    private const string RabbitAmazonSdkDiscoveryPrefetchCount = "RABBITMQ_AMAZONSDK_DISCOVERY_PREFETCH_COUNT";
    /// <summary>
    /// The queue bound to the scan-stopped fanout, so this worker receives its own copy of each
    /// stop broadcast.
    /// </summary>
    private const string StopAmazonSdkDiscoveryQueueName = "stop_amazonsdk_discovery";

    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory, RabbitAmazonSdkDiscoveryPrefetchCount) { }

    public async Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The key is request_discovery_ followed by the AwsSdk value, and the queue adds _queue.
        // The object-discovery, connection-test and download subscriptions repeat this scheme with
        // the same discovery_storage_discovery argument.
        var routingKey = $"request_discovery_{StorageProtocolType.AwsSdk}";
        var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{routingKey}_queue", "discovery_storage_discovery", routingKey);

        // Plain Subscribe expects no reply, unlike the SubscribeRpc registrations, whose callbacks
        // return a response object.
        await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToRequestObjectDiscoveryEvent(Func<RequestObjectDiscoveryRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var routingKey = $"request_object_discovery_{StorageProtocolType.AwsSdk}";
        var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{routingKey}_queue", "discovery_storage_discovery", routingKey);

        // Registered as an RPC, so the RpcResponse the callback returns goes back to the
        // requester.
        await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var eventBusOptions = ScanEvents.GetScanStoppedFanoutEventOptions(StopAmazonSdkDiscoveryQueueName);

        await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToRequestTestStorageConnectionEvent(Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var routingKey = $"request_test_storage_connection_{StorageProtocolType.AwsSdk}";
        var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{routingKey}_queue", "discovery_storage_discovery", routingKey);

        await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var routingKey = $"request_object_download_{StorageProtocolType.AwsSdk}";
        var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions($"{routingKey}_queue", "discovery_storage_discovery", routingKey);

        await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Start events use the shared StartDiscoveryEvent options rather than an AwsSdk key; the
        // protocol travels in the event's discovery information, which
        // DiscoveryRequestFinishedHandler sets to AwsSdk.
        var eventBusOptions = DiscoveryEvents.GetOptions("StartDiscoveryEvent");

        await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The finished, object-found and object-failed publishers differ only in the event name
        // used for the lookup and in the message type.
        var eventBusOptions = DiscoveryEvents.GetOptions("DiscoveryRequestFinishedEvent");

        await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var eventBusOptions = DiscoveryEvents.GetOptions("ObjectDiscoveryFinishedEvent");

        await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var eventBusOptions = DiscoveryEvents.GetOptions("ObjectDiscoveryFailedEvent");

        await EventBus.Publish(message, eventBusOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Telemetry reconfiguration is a fanout like scan stop, with its own queue name for this
        // worker.
        var eventBusOptions = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_amazonsdk_discovery");

        await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }
}
