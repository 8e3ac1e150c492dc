namespace jalridex.mdss.discovery.onedrive.service
{
    /// <summary>
    /// Reports a finished folder and queues one follow-up scan for each subfolder it found.
    /// </summary>
    internal sealed class DiscoveryRequestFinishedHandler : IDiscoveryRequestFinishedHandler
    {
        public DiscoveryRequestFinishedHandler(IEventBusService eventBusService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task HandleDiscoveryRequestFinished(ScanMessage scanMessage, DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, jalridex.mdcs.common.MessagePriority messagePriority, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The finished event goes out before any subfolder is queued. If queuing later fails
            // partway, the folder is still reported, but some subfolders may be left unscanned.
            await _eventBusService.PublishDiscoveryRequestFinished(new DiscoveryRequestFinishedEvent(scanMessage.Id, scanMessage.ExecutionId, discoveryRequestFinishedInformation) { MessagePriority = messagePriority }, cancellationToken).ConfigureAwait(false);

            // Each subfolder keeps the parent's scan id and execution id, so every follow-up scan
            // counts as part of the same run. An empty list queues nothing. A drive, listed by the
            // storage request, is a root (depth 0).
            foreach (string subFolderWebUrl in discoveryRequestFinishedInformation.SubFolders)
            {
                cancellationToken.ThrowIfCancellationRequested();
                DirectoryDiscoveryInformation directoryDiscoveryInformation = new DirectoryDiscoveryInformation(subFolderWebUrl, scanMessage.ExecutionId, StorageProtocolType.GraphSdk) { Depth = string.IsNullOrEmpty(discoveryRequestFinishedInformation.CurrentFolderDetails) ? 0 : discoveryRequestFinishedInformation.Depth + 1 };
                await _eventBusService.RePublishStartDiscoveryEvent(new StartDiscoveryEvent(scanMessage.Id, directoryDiscoveryInformation) { MessagePriority = messagePriority }, cancellationToken).ConfigureAwait(false);
            }
        }

        private readonly IEventBusService _eventBusService;
    }
}
