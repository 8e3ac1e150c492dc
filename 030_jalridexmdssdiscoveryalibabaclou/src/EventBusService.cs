/*
 * Binds the Alibaba Cloud discovery service to the event bus inherited from EventBusServiceBase.
 * The discovery request subscription and the two RPC subscriptions use direct options, all sharing
 * discovery_storage_discovery. Each gets a key built from a fixed prefix plus the AlibabaCloudSdk
 * protocol name, with a queue named after that key. Scan stops and telemetry reconfiguration use
 * fanout options on this service's own named queues. Each publish method looks up options by an
 * event type name and sends the message it is given.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.alibabacloud.service;

public sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
{
    /// <summary>
    /// Passed to the base constructor together with the factory; this class does not read it
    /// anywhere else.
    /// </summary>
    private const string RabbitAlibabaCloudDiscoveryPrefetchCount = "RABBITMQ_ALIBABACLOUD_DISCOVERY_PREFETCH_COUNT";
    private const string StopAlibabaDiscoveryQueueName = "stop_alibaba_discovery";
    private const string ReconfigureTelemetryAlibabaDiscoveryQueueName = "reconfigure_telemetry_alibaba_discovery";

    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory,
        RabbitAlibabaCloudDiscoveryPrefetchCount)
    {
    }

    public async Task SubscribeToRequestDiscoveryEvent(
        Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Concatenating an enum uses its member name. This gives the key
        // request_discovery_AlibabaCloudSdk and the queue request_discovery_AlibabaCloudSdk_queue.
        var key = "request_discovery_" + StorageProtocolType.AlibabaCloudSdk;
        var options = DiscoveryEvents.GetDirectEventBusOptions(key + "_queue",
            "discovery_storage_discovery", key);
        await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanEvents.GetScanStoppedFanoutEventOptions(StopAlibabaDiscoveryQueueName);

        await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToRequestTestStorageConnectionEvent(
        Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var key = "request_test_storage_connection_" + StorageProtocolType.AlibabaCloudSdk;
        var options = DiscoveryEvents.GetDirectEventBusOptions(key + "_queue",
            "discovery_storage_discovery", key);
        // SubscribeRpc takes a callback that returns a response object, whereas Subscribe
        // callbacks return only a Task.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToDownloadObjectInformationRpcEvent(
        Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>>
            callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // Same scheme as the other direct subscriptions, giving
        // request_object_download_AlibabaCloudSdk and its matching queue.
        var key = "request_object_download_" + StorageProtocolType.AlibabaCloudSdk;
        var options = DiscoveryEvents.GetDirectEventBusOptions(key + "_queue",
            "discovery_storage_discovery", key);
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // Unlike the other methods here, this one has no cancellation check before subscribing.
        var options = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryAlibabaDiscoveryQueueName);
        await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }


    public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The string must match the name DiscoveryEvents.GetOptions expects for this event; the
        // same holds for each publish method below.
        var options = DiscoveryEvents.GetOptions("StartDiscoveryEvent");
        await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = DiscoveryEvents.GetOptions("DiscoveryRequestFinishedEvent");
        await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, ScanProcessFlowMessage? scanProcessFlow,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = DiscoveryEvents.GetOptions("ObjectDiscoveryFinishedEvent");
        await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = DiscoveryEvents.GetOptions("ObjectDiscoveryFailedEvent");
        await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
    }
}
