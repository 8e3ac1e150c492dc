/*
 * Turns the outcome of discovering one OneDrive item into a bus event. For a found item it builds
 * the object record through IObjectEntryHandler, asks IPresignedUrlService for download details,
 * and publishes both in one finished event that carries the scan's priority. For a failure it
 * publishes a failed event with the given type and reason.
 */
using Microsoft.Graph.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;

namespace jalridex.mdss.discovery.onedrive.service
{
    internal sealed class ObjectDiscoveredHandler : IObjectDiscoveredHandler
    {
        public ObjectDiscoveredHandler(IObjectEntryHandler objectEntryHandler, IEventBusService eventBusService, IPresignedUrlService signedUrlService)
        {
            _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _signedUrlService = signedUrlService ?? throw new ArgumentNullException(nameof(signedUrlService));
        }

        public async Task HandleObjectDiscoveryFinished(DriveItem discoveredObject, ObjectOwnerInformation owner, ScanMessage scanMessage, ObjectDiscoveryType objectDiscoveryType, CancellationToken cancellationToken = default, string? objectId = null)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Any exception from the three steps, including a cancellation raised while
            // publishing, is rethrown as ObjectDiscoveryException with the original as inner
            // exception; a cancellation caught before the try still surfaces as
            // OperationCanceledException.
            try
            {
                ObjectInformation discoveredObjectInformation = _objectEntryHandler.CreateObjectInformation(discoveredObject, owner, scanMessage.Id, objectId);
                RestDownloadObjectInformation restDownloadObjectInformation = _signedUrlService.GeneratePreSignedUrl(discoveredObject, cancellationToken);

                // The scanProcessFlow argument is passed as null.
                await _eventBusService.PublishObjectDiscoveryFinishedEvent(new ObjectDiscoveryFinishedEvent(scanMessage.Id, discoveredObjectInformation, restDownloadObjectInformation, objectDiscoveryType) { MessagePriority = scanMessage.Priority }, null, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                throw new ObjectDiscoveryException("Unable to handle discovered object", exception);
            }
        }

        public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation, ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Unlike the finished event, no MessagePriority is set and exceptions are not wrapped.
            await _eventBusService.PublishObjectDiscoveryFailedEvent(new ObjectDiscoveryFailedEvent(scanMessage.Id, objectDiscoveryFailedInformation, objectDiscoveryFailedType, reason), cancellationToken).ConfigureAwait(false);
        }

        private readonly IObjectEntryHandler _objectEntryHandler;
        private readonly IEventBusService _eventBusService;
        private readonly IPresignedUrlService _signedUrlService;
    }
}
