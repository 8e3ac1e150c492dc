/*
 * Reports the end of one folder's discovery request and fans the work out to its subfolders. It
 * first publishes a finished event with the scan id, the execution id and the given finished
 * information. It then republishes one start-discovery event per subfolder, one level deeper, so
 * discovery walks the folder tree one request per folder.
 */
using jalridex.mdcs.common;
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class DiscoveryRequestFinishedHandler : IDiscoveryRequestFinishedHandler
{
    private readonly IEventBusService _eventBusService;

    public DiscoveryRequestFinishedHandler(IEventBusService eventBusService)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task HandleDiscoveryRequestFinished(ScanMessage scanMessage, DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, MessagePriority messagePriority, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBusService.PublishDiscoveryRequestFinished(
            new DiscoveryRequestFinishedEvent(scanMessage.Id, scanMessage.ExecutionId, discoveryRequestFinishedInformation) { TenantId = scanMessage.TenantId!, MessagePriority = messagePriority }, cancellationToken).ConfigureAwait(false);

        // Each subfolder becomes its own AwsSdk request, published after the finished event. With
        // Depth 2 and subfolders a/ and b/, two start events at Depth 3 are published. An empty
        // list publishes only the finished event.
        foreach (var directoryPath in discoveryRequestFinishedInformation.SubFolders)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _eventBusService.RePublishStartDiscoveryEvent(new StartDiscoveryEvent(
                scanMessage.Id,
                new DirectoryDiscoveryInformation(
                    directoryPath,
                    scanMessage.ExecutionId,
                    StorageProtocolType.AwsSdk) { Depth = discoveryRequestFinishedInformation.Depth + 1 }) { TenantId = scanMessage.TenantId!, MessagePriority = messagePriority }, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
