/*
 * Walks a share batch by batch through the objects retriever. Each object that passes the workflow
 * filters is reported, and the subfolders found are collected and returned with the finished
 * information. A failure on one object is logged and the walk goes on. Any other failure except
 * cancellation is wrapped in a DiscoveryException that names the storage.
 */
using jalridex.mdss.azurefiles;
using Serilog;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal sealed class RegularDiscovery : IDiscovery
    {
        private readonly IAzureFilesClientFactory _azureFilesClientFactory;
        private readonly IObjectsRetriever _objectsRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly IObjectEntryHandler _objectEntryHandler;

        public RegularDiscovery(IAzureFilesClientFactory azureFilesClientFactory,
            IObjectsRetriever objectsRetriever, IObjectDiscoveredHandler objectDiscoveredHandler, IObjectEntryHandler objectEntryHandler)
        {
            _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
            _azureFilesClientFactory = azureFilesClientFactory ?? throw new ArgumentNullException(nameof(azureFilesClientFactory));
            _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        }

        public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage,
            AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation,
            WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Another storage message type throws here, before the try, so that error is not
            // wrapped.
            var azureFilesStorageMessage = (AzureFilesStorageMessage)storageMessage;

            var shareClient =
                _azureFilesClientFactory.CreateShareClient(azureFilesStorageMessage.AzureFilesCredentials, cancellationToken);
            // Subfolders from every batch are gathered here and handed back in the result; this
            // method does not walk them.
            var subFolders = new List<string>();

            try
            {
                await foreach (var (objects, subItems) in _objectsRetriever.GetObjectsRecursive(shareClient,
                                   azureFilesStorageMessage,
                                   discoveryInformation, cancellationToken))
                {
                    // Cancellation is checked per batch and per object, and
                    // OperationCanceledException passes through the outer catch unwrapped.
                    cancellationToken.ThrowIfCancellationRequested();

                    subFolders.AddRange(subItems);
                    foreach (var azureFilesObject in objects)
                    {
                        // Filtering needs an ObjectInformation, so one is built for every object,
                        // tied to this scan's Id, before the filter check.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Objects outside the workflow's size and date filters are not reported.
                        if (Filtering.ShouldSkipObjectBecauseOfFilters(_objectEntryHandler.CreateObjectInformation(azureFilesObject, scanMessage.Id), workflowMessage.Filters))
                            continue;

                        try
                        {
                            // Objects are reported one at a time, each awaited before the next,
                            // with type Discovery.
                            await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(azureFilesObject,
                                    azureFilesStorageMessage, scanMessage,
                                    ObjectDiscoveryType.Discovery, cancellationToken)
                                .ConfigureAwait(false);
                        }
                        catch (ObjectDiscoveryException ex)
                        {
                            // Only ObjectDiscoveryException is absorbed per object; it is logged
                            // with storage and scan details, and unlike rediscovery no failure is
                            // sent to the handler.
                            var storageLogData = storageMessage.GetLogInfo();
                            var objectDataStorage = azureFilesObject.GetLogInfo();
                            var scanMessageLog = scanMessage.GetLogInfo();
                            Log.Error(ex,
                                $@"Exception while processing Azure Files object {objectDataStorage.Template} from storage {storageLogData.Template} of scan {scanMessageLog.Template}",
                                objectDataStorage.DataObjects.Concat(storageLogData.DataObjects)
                                    .Concat(scanMessageLog.DataObjects).ToArray());
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any other exception, from listing or from handling, stops the whole walk;
                // objects already reported stay reported.
                throw new DiscoveryException(@"Exception while discovering storage " + storageMessage.Name, ex);
            }

            // The result carries the finished state, the request's folder details and every
            // collected subfolder; e.g. batches listing [a] and then [b, c] give [a, b, c].
            return new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState(),
                discoveryInformation.GetFolderDetails(), subFolders);
        }
    }
}
