/*
 * Lists a container, or a part of it, through the retriever's asynchronous stream of pages. Each
 * page holds a batch of blobs and the sub-folder paths found. Sub-folder paths are collected
 * across all pages. Each blob is checked against the workflow filters and, if kept, passed to the
 * discovered-object handler. A single object's failure is logged and skipped, any other failure
 * except cancellation is wrapped in DiscoveryException, and the result carries the finished state,
 * the folder details and the collected sub-folders.
 */
using System;
using Azure.Storage.Blobs;
using jalridex.mdcs.azureblob;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class RegularDiscovery : IDiscovery
    {
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly IObjectsRetriever _objectsRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly IObjectEntryHandler _objectEntryHandler;

        public RegularDiscovery(IAzureBlobClientFactory azureBlobClientFactory, IObjectsRetriever objectsRetriever, IObjectDiscoveredHandler objectDiscoveredHandler,
            IObjectEntryHandler objectEntryHandler)
        {
            _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        }

        public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Sub-folder paths from every page accumulate here and are returned in the result.
            var subFolders = new List<string>();
            // The cast and client creation sit outside the try, so their exceptions are not
            // wrapped in DiscoveryException.
            var azureBlobStorage = (AzureBlobStorageMessage)storageMessage;
            BlobContainerClient azureBlobClient = _azureBlobClientFactory.GetBlobContainerClient(azureBlobStorage.AzureBlobCredentials, azureBlobStorage.AzureBlobSource.Container);

            try
            {
                // WithCancellation also passes the token to the enumerator, so cancellation can
                // stop the listing between pages.
                await foreach (var (objects, subFolderPaths) in _objectsRetriever.GetObjectsRecursive(azureBlobClient, discoveryInformation, cancellationToken)
                                   .WithCancellation(cancellationToken)
                                   .ConfigureAwait(false))
                {
                    // Cancellation is checked per page and again per object, so a large page stops
                    // partway through.
                    cancellationToken.ThrowIfCancellationRequested();

                    subFolders.AddRange(subFolderPaths);

                    foreach (var blobItem in objects)
                    {
                        // Object information is built only to feed the filter check; the handler
                        // below gets the raw blob item.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Objects outside the workflow's size and date filters are not reported.
                        if (Filtering.ShouldSkipObjectBecauseOfFilters(_objectEntryHandler.CreateObjectInformation(blobItem, scanMessage.Id, azureBlobStorage.AzureBlobSource.Container), workflowMessage.Filters))
                            continue;

                        try
                        {
                            // New objects are reported as Discovery with no existing Id.
                            await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(blobItem, azureBlobStorage, scanMessage, ObjectDiscoveryType.Discovery, null, cancellationToken).ConfigureAwait(false);
                        }
                        catch (ObjectDiscoveryException e)
                        {
                            // A failing object is logged with object, storage and scan details,
                            // and the loop continues with the next one.
                            var storageLog = storageMessage.GetLogInfo();
                            var scanLog = scanMessage.GetLogInfo();
                            var objectLog = blobItem.GetLogInfo();
                            Log.Error(e, $"Exception while processing Azure Blob object {objectLog.Template} for storage {storageLog.Template} of scan {scanLog.Template}",
                                objectLog.DataObjects.Concat(storageLog.DataObjects).Concat(scanLog.DataObjects).ToArray());
                        }
                    }
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                throw new DiscoveryException("Exception while discovering storage " + storageMessage.Name, e);
            }

            // The finished state and the folder details both come from the incoming discovery
            // information.
            return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(), discoveryInformation.GetFolderDetails(), subFolders);
        }
    }
}
