/*
 * Reacts to one folder's discovery finishing by announcing it and queuing discovery for each of
 * its subfolders. One DiscoveryRequestFinishedEvent goes out first, then one StartDiscoveryEvent
 * per subfolder, all with the scan's id, its tenant and the priority the caller passes in, so
 * deeper levels are reached through further events rather than by a loop here.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.discovery;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class DiscoveryRequestFinishedHandler : IDiscoveryRequestFinishedHandler
    {
        private readonly IEventBusService _eventBusService;

        public DiscoveryRequestFinishedHandler(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task HandleDiscoveryRequestFinished(ScanMessage scanMessage,
            DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, MessagePriority messagePriority,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await _eventBusService.PublishDiscoveryRequestFinished(
                new DiscoveryRequestFinishedEvent(scanMessage.Id, scanMessage.ExecutionId,
                    discoveryRequestFinishedInformation) { TenantId = scanMessage.TenantId!, MessagePriority = messagePriority }, cancellationToken).ConfigureAwait(false);
            // Each subfolder becomes a child request one level deeper, tagged with the Azure Blob
            // SDK protocol and the same execution id: a folder finished at Depth 2 yields children
            // at Depth 3.
            foreach (var discoveryInformation in discoveryRequestFinishedInformation.SubFolders.Select(subFolder =>
                         new DirectoryDiscoveryInformation(subFolder, scanMessage.ExecutionId,
                             StorageProtocolType.AzureBlobSdk) { Depth = discoveryRequestFinishedInformation.Depth + 1 }))
            {
                // Checked for each subfolder, so a cancellation midway leaves the finished event
                // and the earlier children already published.
                cancellationToken.ThrowIfCancellationRequested();
                await _eventBusService.RePublishStartDiscoveryEvent(
                        new StartDiscoveryEvent(scanMessage.Id, discoveryInformation) { TenantId = scanMessage.TenantId!, MessagePriority = messagePriority }, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
