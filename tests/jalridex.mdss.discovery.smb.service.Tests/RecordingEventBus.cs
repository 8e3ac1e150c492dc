using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.smb.service.Tests;

/// <summary>
/// Keeps the callbacks the worker subscribes and the messages it publishes, in place of RabbitMQ.
/// </summary>
internal sealed class RecordingEventBus : IEventBusServiceWithPresignedUrlSupport
{
    public Func<RequestDiscoveryEvent, CancellationToken, Task> RequestDiscovery = null!;
    public Func<ScanStoppedEvent, CancellationToken, Task> ScanStopped = null!;
    public Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> TestConnection = null!;
    public Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> Download = null!;
    public readonly List<object> Published = [];

    public Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => Set(() => RequestDiscovery = callbackFunction);
    public Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => Set(() => ScanStopped = callbackFunction);
    public Task SubscribeToRequestTestStorageConnectionEvent(Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Set(() => TestConnection = callbackFunction);
    public Task SubscribeToDownloadObjectInformationRpcEvent(Func<GenerateDownloadObjectInformationRpcEvent, CancellationToken, Task<GenerateObjectDownloadInformationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) => Set(() => Download = callbackFunction);
    public Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message, CancellationToken cancellationToken = default) => Set(() => Published.Add(message));
    public Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken = default) => Set(() => Published.Add(message));
    public Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message, CancellationToken cancellationToken = default) => Set(() => Published.Add(message));
    public Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default) => Set(() => Published.Add(message));

    private static Task Set(Action action)
    {
        action();
        return Task.CompletedTask;
    }
}
