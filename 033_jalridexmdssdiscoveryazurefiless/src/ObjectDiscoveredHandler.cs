using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service
{
    /// <summary>
    /// Class representing the handler used to handle discovered objects.
    /// </summary>
    internal sealed class ObjectDiscoveredHandler : IObjectDiscoveredHandler
    {
        private readonly IEventBusService _eventBusService;
        private readonly IObjectEntryHandler _objectEntryHandler;
        private readonly IPresignedUrlService _presignedUrlService;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="eventBusService">A <see cref="IEventBusService"/> instance.</param>
        /// <param name="objectEntryHandler">A <see cref="IObjectEntryHandler"/> instance.</param>
        /// <param name="presignedUrlService">A <see cref="IPresignedUrlService"/> instance.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public ObjectDiscoveredHandler(IEventBusService eventBusService, IObjectEntryHandler objectEntryHandler, IPresignedUrlService presignedUrlService)
        {
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
            _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
        }
        
        /// <summary>
        /// Method used to handle a discovered object.
        /// </summary>
        /// <param name="azureFilesObject">A <see cref="AzureFilesObject"/> instance representing the discovered object.</param>
        /// <param name="storageMessage">A <see cref="AzureFilesStorageMessage"/> instance.</param>
        /// <param name="scanMessage">A <see cref="ScanMessage"/> instance.</param>
        /// <param name="objectDiscoveryType">The <see cref="ObjectDiscoveryType"/> of the object for which to perform the discovery operation.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <exception cref="ObjectDiscoveryException">If the discovery for the current object fails.</exception>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task HandleObjectDiscoveryFinished(AzureFilesObject azureFilesObject, AzureFilesStorageMessage storageMessage,  ScanMessage scanMessage, ObjectDiscoveryType objectDiscoveryType,
            CancellationToken cancellationToken = default, string? objectId = null)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            try
            {
                var objectInformation = _objectEntryHandler.CreateObjectInformation(azureFilesObject, scanMessage.Id, objectId);
                // The download link is built from the object's path with the storage credentials
                // before the event is published, so a failure to build the link means no finished
                // event for that object.
                var downloadObjectInformation = new RestDownloadObjectInformation(new Uri(await _presignedUrlService.GeneratePreSignedUrl(storageMessage.AzureFilesCredentials, objectInformation.Path, cancellationToken)), azureFilesObject.Size);
                
                await _eventBusService.PublishObjectDiscoveryFinishedEvent(
                    new ObjectDiscoveryFinishedEvent(scanMessage.Id, objectInformation, downloadObjectInformation, objectDiscoveryType) { MessagePriority = scanMessage.Priority },
                    null, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Every failure, including cancellation, is wrapped in ObjectDiscoveryException,
                // so callers see one exception type and must read InnerException to tell them
                // apart.
                throw new ObjectDiscoveryException("Unable to handle discovered object", ex);
            }
        }
        
        /// <summary>
        /// Method used to handle a discovery object listing failed event.
        /// </summary>
        /// <param name="scanMessage">A <see cref="ScanMessage"/> instance.</param>
        /// <param name="objectDiscoveryFailedInformation">A <see cref="ObjectDiscoveryFailedInformation"/> instance.</param>
        /// <param name="objectDiscoveryFailedType">The <see cref="ObjectDiscoveryFailedType"/> of the object that discovery has failed.</param>
        /// <param name="reason">A <see cref="String"/> instance containing the reason that the discovery of the current object failed.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used for cooperative cancellation of tasks.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage, ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
            ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _eventBusService.PublishObjectDiscoveryFailedEvent(
                    new ObjectDiscoveryFailedEvent(scanMessage.Id, objectDiscoveryFailedInformation,
                        objectDiscoveryFailedType, reason),
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
