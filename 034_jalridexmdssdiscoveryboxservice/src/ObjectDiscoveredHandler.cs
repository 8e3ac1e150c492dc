/*
 * Reports the outcome of discovering a single Box file as bus events. For a found file it builds
 * the object record through the entry handler, adds a presigned download URL for the file, and
 * publishes a finished event. For a failure it publishes a failed event with the given type and
 * reason. Both events take their scan id and tenant from the scan message.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;

namespace jalridex.mdss.discovery.box.service;

internal sealed class ObjectDiscoveredHandler : IObjectDiscoveredHandler
{
    private readonly IObjectEntryHandler _objectEntryHandler;
    private readonly IEventBusService _eventBusService;
    private readonly IPresignedUrlService _signedUrlService;

    public ObjectDiscoveredHandler(IObjectEntryHandler objectEntryHandler, IEventBusService eventBusService, IPresignedUrlService signedUrlService)
    {
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _signedUrlService = signedUrlService ?? throw new ArgumentNullException(nameof(signedUrlService));
    }

    public async Task HandleObjectDiscoveryFinished(IBoxClient boxClient, BoxFile discoveredObject, BoxUser user, ScanMessage scanMessage, string folderPath, ObjectDiscoveryType objectDiscoveryType, CancellationToken cancellationToken = default, string? objectId = null)
    {
        // This check is outside the try, so a cancellation seen here surfaces as
        // OperationCanceledException, not ObjectDiscoveryException.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            ObjectInformation discoveredObjectInformation = _objectEntryHandler.CreateObjectInformation(discoveredObject, user, scanMessage.Id, folderPath, objectId);
            // The size comes from the built record, which turns a missing Box size into 0, so in
            // that case the URL is requested with size 0.
            RestDownloadObjectInformation downloadObjectInformation = _signedUrlService.GeneratePreSignedUrl(boxClient, discoveredObject.Id, discoveredObjectInformation.Size, cancellationToken);
            ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent =
                new(scanMessage.Id, discoveredObjectInformation, downloadObjectInformation, objectDiscoveryType) { TenantId = scanMessage.TenantId! };

            await _eventBusService.PublishObjectDiscoveryFinishedEvent(objectDiscoveryFinishedEvent, null, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Any failure in building, signing or publishing, a cancelled publish included, is
            // wrapped with the original as inner exception.
            throw new ObjectDiscoveryException("Unable to handle discovered object", exception);
        }
    }

    public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation, ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ObjectDiscoveryFailedEvent objectDiscoveryFailedEvent = new(scanMessage.Id, objectDiscoveryFailedInformation, objectDiscoveryFailedType, reason) { TenantId = scanMessage.TenantId! };

        // The failure path has no try, so publish errors reach the caller unwrapped.
        await _eventBusService.PublishObjectDiscoveryFailedEvent(objectDiscoveryFailedEvent, cancellationToken).ConfigureAwait(false);
    }
}
