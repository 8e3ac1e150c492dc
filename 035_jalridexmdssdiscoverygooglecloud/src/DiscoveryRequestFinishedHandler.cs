/*
 * Reports that a discovery request has finished and starts further discovery for each subfolder it
 * found. The handler first publishes one finished event carrying the scan id, the execution id and
 * the finished information. It then republishes one start event per subfolder, one level deeper.
 * Every event goes through the shared event bus service and carries the caller's priority.
 */
using System;
using jalridex.mdcs.common;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class DiscoveryRequestFinishedHandler : IDiscoveryRequestFinishedHandler
    {
        private readonly IEventBusService _eventBusService;
        
        public DiscoveryRequestFinishedHandler(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task HandleDiscoveryRequestFinished(ScanMessage scanMessage,
            DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, MessagePriority messagePriority, CancellationToken cancellationToken = default)
        {
            // The token is checked before each publish, so a cancelled scan stops between events;
            // events already sent stay sent.
            cancellationToken.ThrowIfCancellationRequested();
            await _eventBusService.PublishDiscoveryRequestFinished(
                    new DiscoveryRequestFinishedEvent(scanMessage.Id, scanMessage.ExecutionId, discoveryRequestFinishedInformation) { MessagePriority = messagePriority }, cancellationToken)
                .ConfigureAwait(false);

            //Retrigger the process for objects in subfolders
            foreach (var subDirectory in discoveryRequestFinishedInformation.SubFolders)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Depth is the parent's depth plus one: a request at depth 2 that found "a/" and
                // "b/" yields two start events at depth 3, each tied to the same execution id and
                // the GoogleCloudSdk protocol.
                await _eventBusService.RePublishStartDiscoveryEvent(new StartDiscoveryEvent(scanMessage.Id,
                            new DirectoryDiscoveryInformation(subDirectory, scanMessage.ExecutionId,
                                StorageProtocolType.GoogleCloudSdk) { Depth = discoveryRequestFinishedInformation.Depth + 1 }) { MessagePriority = messagePriority }, cancellationToken)
                        .ConfigureAwait(false);
            }
        }
    }
}
