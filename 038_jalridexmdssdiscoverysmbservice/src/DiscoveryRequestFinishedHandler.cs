/*
 * Reports the end of one folder's discovery on the event bus and then fans out its subfolders. It
 * first publishes a finished event carrying the result, then republishes one start-discovery event
 * per subfolder. Every event is tagged with the scan's tenant and the incoming priority.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;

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

        // Each subfolder becomes its own SMB start-discovery request with depth incremented by
        // one, e.g. subfolders found at depth 2 are queued at depth 3; an empty list queues
        // nothing.
        foreach (var subFolder in discoveryRequestFinishedInformation.SubFolders)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _eventBusService.RePublishStartDiscoveryEvent(new StartDiscoveryEvent(scanMessage.Id, new DirectoryDiscoveryInformation(subFolder, scanMessage.ExecutionId, StorageProtocolType.Smb) { Depth = discoveryRequestFinishedInformation.Depth + 1 }) { TenantId = scanMessage.TenantId!, MessagePriority = messagePriority }, cancellationToken).ConfigureAwait(false);
        }
    }
}
