/*
 * Gives the Box discovery service its side of the message bus. It offers subscriptions for
 * incoming discovery requests, scan stops and telemetry reconfiguration, two RPC subscriptions,
 * and publishers for the discovery events the handlers produce. Direct subscriptions build their
 * queue name and last option argument from one string made from the Box protocol name. Publishers
 * look their options up by the event type's name. The EventBus used throughout comes from the base
 * class, which also receives the prefetch setting key.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.box.service;

internal sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
{
    /// <summary>
    /// Name of the setting, handed to the base constructor, that holds the prefetch count for this
    /// service's consumers.
    /// </summary>
    private const string RabbitBoxDiscoveryPrefetchCount = "RABBITMQ_BOX_DISCOVERY_PREFETCH_COUNT";
    /// <summary>
    /// Fixed queue names passed to the fanout option builders below; they name this service's own
    /// queue for scan-stop and telemetry messages.
    /// </summary>
    private const string StopBoxDiscoveryQueueName = "stop_box_discovery";
    private const string ReconfigureTelemetryBoxDiscoveryQueueName = "reconfigure_telemetry_box_discovery";

    public EventBusService(IEventBusFactory eventBusFactory)
        : base(eventBusFactory, RabbitBoxDiscoveryPrefetchCount)
    {
    }

    public async Task SubscribeToRequestDiscoveryEvent(
        Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Enum ToString gives the member name, so the queue becomes
        // "request_discovery_BoxSdk_queue" and the bare string is the last option argument next to
        // the shared "discovery_storage_discovery" name. Renaming the enum member changes all
        // three direct queue names in this class.
        string subscribeToRequestDiscoveryEvent = "request_discovery_" +
                                                  StorageProtocolType.BoxSdk.ToString();

        EventBusOptions subscribeRequestDiscoveryOptions = DiscoveryEvents.GetDirectEventBusOptions(
            subscribeToRequestDiscoveryEvent + "_queue",
            "discovery_storage_discovery",
            subscribeToRequestDiscoveryEvent);

        await EventBus.Subscribe(subscribeRequestDiscoveryOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToScanStoppedEvent(
        Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // No protocol suffix is involved here: the queue name is the constant above.
        EventBusOptions scanStoppedOptions = ScanEvents.GetScanStoppedFanoutEventOptions(StopBoxDiscoveryQueueName);

        await EventBus.Subscribe(scanStoppedOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToRequestTestStorageConnectionEvent(
        Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        string subscribeToRequestStorageValidationEvent =
            "request_test_storage_connection_" + StorageProtocolType.BoxSdk.ToString();

        EventBusOptions subscribeToRequestStorageValidationOptions = DiscoveryEvents.GetDirectEventBusOptions(
            subscribeToRequestStorageValidationEvent + "_queue",
            "discovery_storage_discovery",
            subscribeToRequestStorageValidationEvent);

        // SubscribeRpc takes a callback that returns a response, here a
        // StorageValidationRpcResponse sent back for the request, unlike the Task-only callbacks
        // given to Subscribe.
        await EventBus.SubscribeRpc(
                subscribeToRequestStorageValidationOptions, callbackFunction, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task SubscribeToDownloadObjectInformationRpcEvent(
        Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Gives "request_object_download_BoxSdk", built the same way as the discovery request
        // queue; the callback answers with the object's download information.
        string subscribeToObjectDownload =
            "request_object_download_" + StorageProtocolType.BoxSdk.ToString();

        EventBusOptions subscribeToObjectDownloadOptions = DiscoveryEvents.GetDirectEventBusOptions(
            subscribeToObjectDownload + "_queue",
            "discovery_storage_discovery",
            subscribeToObjectDownload);

        await EventBus.SubscribeRpc(
                subscribeToObjectDownloadOptions, callbackFunction, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Options are looked up by the event class name, so renaming the event class changes which
        // options are used.
        EventBusOptions eventOptions = DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent));
        await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        EventBusOptions eventOptions = DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent));
        await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message,
        ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        EventBusOptions eventOptions = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent));
        await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        EventBusOptions eventOptions = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFailedEvent));
        await EventBus.Publish(message, eventOptions, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Telemetry options come from the discovery events helper, using this service's own queue
        // name.
        EventBusOptions eventOptions = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetryBoxDiscoveryQueueName);
        await EventBus.Subscribe(eventOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }
}
