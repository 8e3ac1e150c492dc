/*
 * Turns a finished discovery request into follow-up messages. It first publishes one
 * DiscoveryRequestFinishedEvent carrying the request's result. It then queues one
 * StartDiscoveryEvent per subfolder string, so each subfolder is discovered as its own job. Every
 * message copies the scan's id, its tenant and the caller's priority, and all of them go out
 * through the injected event bus service in that order.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.box.service;

internal sealed class DiscoveryRequestFinishedHandler : IDiscoveryRequestFinishedHandler
{
    private readonly IEventBusService _eventBusService;

    public DiscoveryRequestFinishedHandler(IEventBusService eventBusService)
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

        var message = new DiscoveryRequestFinishedEvent(
            scanMessage.Id,
            scanMessage.ExecutionId,
            discoveryRequestFinishedInformation) { TenantId = scanMessage.TenantId!, MessagePriority = messagePriority };

        // The finished event is published before any child job is queued, so a cancellation during
        // the loop leaves it published with only the earlier subfolders queued.
        await _eventBusService.PublishDiscoveryRequestFinished(message, cancellationToken)
            .ConfigureAwait(false);

        // Depth example: if the current folder details are non-empty and Depth is 2, every child
        // is queued at depth 3. An empty subfolder list queues nothing.
        foreach (string subFolder in discoveryRequestFinishedInformation.SubFolders)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Each subfolder string becomes the directory of a new job under the same scan and
            // execution ids. A user's root, listed by the storage request, is a root (depth 0).
            DirectoryDiscoveryInformation discoveryInformation =
                new(subFolder, scanMessage.ExecutionId, StorageProtocolType.BoxSdk) { Depth = string.IsNullOrEmpty(discoveryRequestFinishedInformation.CurrentFolderDetails) ? 0 : discoveryRequestFinishedInformation.Depth + 1 };
            StartDiscoveryEvent startDiscoveryEvent = new(scanMessage.Id, discoveryInformation) { TenantId = scanMessage.TenantId!, MessagePriority = messagePriority };

            await _eventBusService.RePublishStartDiscoveryEvent(startDiscoveryEvent, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
