/*
 * Adapts a shared event bus base to the SMB discovery service. Subscriptions bind handlers to
 * SMB-specific queues, and the publish methods send discovery results and follow-up requests with
 * options looked up by event type name. Request, test-connection and download queues share the
 * name discovery_storage_discovery, each with its own SMB-suffixed routing key. Scan-stopped and
 * telemetry events use fanout options with fixed SMB queue names. The prefetch count setting name
 * is handed to the base constructor.
 */
namespace jalridex.mdss.discovery.smb.service;

using eventbus.common;

internal sealed class EventBusService : EventBusServiceBase, IEventBusServiceWithPresignedUrlSupport
{
    private const string StopSmbDiscoveryQueueName = "stop_smb_discovery";
    private const string ReconfigureTelemetrySmbDiscoveryQueueName = "reconfigure_telemetry_smb_discovery";
    private const string RabbitSmbDiscoveryPrefetchCount = "RABBITMQ_SMB_DISCOVERY_PREFETCH_COUNT";

    /// <summary>
    /// The base receives the factory and the prefetch setting name, and every method here uses the
    /// EventBus property that comes from that base.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory, RabbitSmbDiscoveryPrefetchCount)
    {
    }

    public async Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Concatenating the enum gives its member name, so the key is request_discovery_ followed
        // by the SMB member's name, and the queue adds _queue; the test and download keys are
        // built the same way.
        var objectDiscoveryEventRoutingKey = "request_discovery_" + StorageProtocolType.Smb;
        var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions(objectDiscoveryEventRoutingKey + "_queue", "discovery_storage_discovery", objectDiscoveryEventRoutingKey);
        await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Scan-stopped uses fanout options under the fixed queue name instead of a routing key.
        var eventBusOptions = ScanEvents.GetScanStoppedFanoutEventOptions(StopSmbDiscoveryQueueName);
        await EventBus.Subscribe(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToRequestTestStorageConnectionEvent(Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var eventBusKey = "request_test_storage_connection_" + StorageProtocolType.Smb;
        var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions(eventBusKey + "_queue", "discovery_storage_discovery", eventBusKey);
        // SubscribeRpc is used rather than Subscribe because the callback returns a response
        // object for the request.
        await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var eventBusKey = "request_object_download_" + StorageProtocolType.Smb;
        var eventBusOptions = DiscoveryEvents.GetDirectEventBusOptions(eventBusKey + "_queue", "discovery_storage_discovery", eventBusKey);
        await EventBus.SubscribeRpc(eventBusOptions, callbackFunction, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The finished handler calls this to queue each subfolder as a new discovery request.
    /// </summary>
    public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Publish options are found by event type name, so renaming the event class changes which
        // options are used.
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
        var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent));
        await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
    }

    public async Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFailedEvent));
        await EventBus.Publish(message, options, cancellationToken).ConfigureAwait(false);
    }

    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions(ReconfigureTelemetrySmbDiscoveryQueueName);
        await EventBus.Subscribe(options, callbackFunction, cancellationToken).ConfigureAwait(false);
    }
}
