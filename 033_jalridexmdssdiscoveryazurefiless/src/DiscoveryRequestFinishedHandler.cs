using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.azurefiles.service
{
    /// <summary>
    /// Class representing the handler used to handle the discovery request finished.
    /// </summary>
    internal sealed class DiscoveryRequestFinishedHandler : IDiscoveryRequestFinishedHandler
    {
        private readonly IEventBusService _eventBusService;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="eventBusService">A <see cref="IEventBusService"/> instance.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public DiscoveryRequestFinishedHandler(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        /// <summary>
        /// Method used to handle the discovery request finished. 
        /// It creates the request finished event and publishes it.
        /// </summary>
        /// <param name="scanMessage">A <see cref="ScanMessage"/> instance.</param>
        /// <param name="discoveryRequestFinishedInformation">A <see cref="DiscoveryRequestFinishedInformation"/> instance.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task HandleDiscoveryRequestFinished(ScanMessage scanMessage, DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, MessagePriority messagePriority, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The finished event goes out before any subfolder is queued, so it is published even
            // when cancellation stops the loop that follows.
            await _eventBusService.PublishDiscoveryRequestFinished(
                    new DiscoveryRequestFinishedEvent(scanMessage.Id, scanMessage.ExecutionId, discoveryRequestFinishedInformation) { MessagePriority = messagePriority },
                    cancellationToken)
                .ConfigureAwait(false);

            // Each subfolder becomes a new start discovery event, which is how listing walks down
            // the share one folder level per request; an empty list ends this branch.
            foreach (var subfolder in discoveryRequestFinishedInformation.SubFolders)
            {
                // Cancellation between publishes can leave only some subfolders queued.
                cancellationToken.ThrowIfCancellationRequested();
                
                // Recursively re-publish start discovery
                await _eventBusService.RePublishStartDiscoveryEvent(
                    new StartDiscoveryEvent(scanMessage.Id,
                        new DirectoryDiscoveryInformation(subfolder, scanMessage.ExecutionId, StorageProtocolType.AzureFilesSdk) { Depth = discoveryRequestFinishedInformation.Depth + 1 }) { MessagePriority = messagePriority },
                    cancellationToken)
                    .ConfigureAwait(false);
            }
        }
    }
}
