/*
 * Turns a discovered Google Cloud object into a discovery-finished event, and forwards discovery
 * failures. For an object that was found, it builds the object information through the entry
 * handler and generates a presigned URL for the object's full name in the message's bucket. It
 * pairs that URL with the size and publishes the event at the scan's priority. Failures are
 * published as failed events with the given type and reason, and no priority is set on them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Storage.v1.Data;
using Object = Google.Apis.Storage.v1.Data.Object;
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using DownloadObjectInformation = jalridex.mdcs.common.DownloadObjectInformation;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class ObjectDiscoveredHandler : IObjectDiscoveredHandler
    {
        private readonly IObjectEntryHandler _objectEntryHandler;
        private readonly IEventBusService _eventBusService;
        private readonly IPresignedUrlService _signedUrlService;
        
        public ObjectDiscoveredHandler(
            IObjectEntryHandler objectEntryHandler,
            IEventBusService eventBusService,
            IPresignedUrlService signedUrlService
            )
        {
            _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _signedUrlService = signedUrlService ?? throw new ArgumentNullException(nameof(signedUrlService));
        }


        public async Task HandleObjectDiscoveryFinished(Object discoveredObject,
            GoogleCloudStorageMessage storageMessage, ScanMessage scanMessage,
            ObjectDiscoveryType objectDiscoveryType, string? objectId = null,
            CancellationToken cancellationToken = default)
        {
            // This check sits outside the try, so an early cancellation is not wrapped.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var objectInformation = _objectEntryHandler.CreateObjectInformation(discoveredObject, scanMessage.Id, objectId);
                
                // The size comes from the object information built above, so the download
                // information and the event report the same value.
                RestDownloadObjectInformation downloadObjectInformation = new(
                    await _signedUrlService.GeneratePreSignedUrl(storageMessage.GoogleCloudStorageCredentials,
                        storageMessage.GoogleCloudStorageSource.BucketName, discoveredObject.Name, cancellationToken).ConfigureAwait(false), objectInformation.Size);

                // Null is passed as the scan process flow.
                await _eventBusService.PublishObjectDiscoveryFinishedEvent(new ObjectDiscoveryFinishedEvent(
                    scanMessage.Id, objectInformation, downloadObjectInformation, objectDiscoveryType) { MessagePriority = scanMessage.Priority }, null, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Any failure inside the try, including a cancellation during URL generation or
                // publishing, comes out as ObjectDiscoveryException.
                throw new ObjectDiscoveryException("Unable to handle discovered object", exception);
            }
        }

        public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage,
            ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
            ObjectDiscoveryFailedType objectDiscoveryFailedType,
            string reason,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // There is no try here, so publishing errors reach the caller unwrapped.
            await _eventBusService.PublishObjectDiscoveryFailedEvent(new ObjectDiscoveryFailedEvent(scanMessage.Id,
                        objectDiscoveryFailedInformation, objectDiscoveryFailedType, reason), cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
