/*
 * Closes out one folder's discovery request. It publishes a finished event for the scan and its
 * execution, then republishes a start event for each subfolder that was found, one level deeper.
 * All of these events go out at the given priority.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class DiscoveryRequestFinishedHandler
    : IDiscoveryRequestFinishedHandler
{
    private readonly IEventBusService _eventBusService;

    public DiscoveryRequestFinishedHandler(
        IEventBusService eventBusService)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task HandleDiscoveryRequestFinished(
        ScanMessage scanMessage,
        DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation,
        MessagePriority messagePriority,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The finished event goes out before any subfolder is handled. A cancellation between
        // subfolders therefore leaves the finished event sent and only some subfolders requested.
        await _eventBusService.PublishDiscoveryRequestFinished(
                new DiscoveryRequestFinishedEvent(scanMessage.Id, scanMessage.ExecutionId,
                    discoveryRequestFinishedInformation) { MessagePriority = messagePriority }, cancellationToken)
            .ConfigureAwait(false);

        foreach (var folder in discoveryRequestFinishedInformation.SubFolders)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each child is queued as an AlibabaCloudSdk directory with a Depth one above the
            // parent. For example, depth 2 with subfolders a/ and b/ yields two start events at
            // depth 3.
            await _eventBusService.RePublishStartDiscoveryEvent(
                    new StartDiscoveryEvent(scanMessage.Id,
                        new DirectoryDiscoveryInformation(folder, scanMessage.ExecutionId,
                            StorageProtocolType.AlibabaCloudSdk) { Depth = discoveryRequestFinishedInformation.Depth + 1 }) { MessagePriority = messagePriority },
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
