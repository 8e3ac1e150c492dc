/*
 * Turns one found blob into a published discovery result, or publishes a failure for an object
 * that could not be handled. On success, the entry handler builds the object metadata first, then
 * a signed URL is requested for the blob's name in its container, and both go out in one
 * ObjectDiscoveryFinishedEvent. Both paths copy the scan's id, tenant and priority onto the event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class ObjectDiscoveredHandler : IObjectDiscoveredHandler
    {
        private readonly IPresignedUrlService _presignedUrlService;
        private readonly IObjectEntryHandler _objectEntryHandler;
        private readonly IEventBusService _eventBusService;

        public ObjectDiscoveredHandler(IPresignedUrlService presignedUrlService, IObjectEntryHandler objectEntryHandler,
            IEventBusService eventBusService)
        {
            _presignedUrlService =
                presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
            _objectEntryHandler =
                objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public async Task HandleObjectDiscoveryFinished(BlobItem blobItem, AzureBlobStorageMessage storageMessage,
            ScanMessage scanMessage, ObjectDiscoveryType objectDiscoveryType, string? objectId = null, 
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Any failure in building, signing or publishing is rewrapped as
            // ObjectDiscoveryException with the original as the inner exception, so callers see
            // one exception type; a cancellation during the awaited calls is wrapped too.
            try
            {
                var objectInformation = _objectEntryHandler.CreateObjectInformation(blobItem, scanMessage.Id,
                    storageMessage.AzureBlobSource.Container, objectId);
                // blobItem.Name is used as the listing returns it, whereas
                // DownloadInformationRetriever first strips the container from a stored path.
                var presignedUrl =
                    await _presignedUrlService.GeneratePreSignedUrl(blobItem.Name, storageMessage.AzureBlobCredentials,
                            storageMessage.AzureBlobSource.Container, cancellationToken)
                        .ConfigureAwait(false);
                // The size is taken from the built object information, so the download details and
                // the event's object record carry the same value.
                var downloadInformation = new RestDownloadObjectInformation(presignedUrl, objectInformation.Size);
                await _eventBusService.PublishObjectDiscoveryFinishedEvent(
                    new ObjectDiscoveryFinishedEvent(scanMessage.Id, objectInformation, downloadInformation,
                        objectDiscoveryType) { TenantId = scanMessage.TenantId!, MessagePriority = scanMessage.Priority }, null, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new ObjectDiscoveryException("Unable to handle discovered object", e);
            }
        }

        public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage,
            ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
            ObjectDiscoveryFailedType objectDiscoveryFailedType,
            string reason, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // No try block here, so a publish failure reaches the caller unwrapped, unlike the
            // success path.
            await _eventBusService.PublishObjectDiscoveryFailedEvent(
                new ObjectDiscoveryFailedEvent(scanMessage.Id, objectDiscoveryFailedInformation,
                    objectDiscoveryFailedType, reason) { TenantId = scanMessage.TenantId!, MessagePriority = scanMessage.Priority },
                cancellationToken).ConfigureAwait(false);
        }
    }
}
