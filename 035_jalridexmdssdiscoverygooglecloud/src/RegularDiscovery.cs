/*
 * Lists a storage location and reports each object that passes the workflow filters. Objects
 * arrive from IObjectsRetriever.GetObjectsRecursive in batches, each pairing objects with
 * subfolder paths. The paths are collected and returned in the finished result along with the
 * folder details, while each object goes to IObjectDiscoveredHandler. A failure on one object is
 * logged and the listing continues; other failures abort the whole discovery.
 */
using System.Linq;
using Google.Apis.Storage.v1.Data;
using ParallelForEachStorageClientData = (System.Collections.Generic.IEnumerable<Google.Apis.Storage.v1.Data.Object> objects, System.Collections.Generic.IEnumerable<string> objectPath);
using Object = Google.Apis.Storage.v1.Data.Object;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using jalridex.mdss.googlecloud;
using Serilog;

namespace jalridex.mdss.discovery.googlecloud.service;

internal sealed class RegularDiscovery : IDiscovery
{
    private readonly IGoogleCloudClientFactory _clientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly IObjectEntryHandler _objectEntryHandler;

    public RegularDiscovery(IGoogleCloudClientFactory clientFactory, IObjectsRetriever objectsRetriever,
        IObjectDiscoveredHandler objectDiscoveredHandler, IObjectEntryHandler objectEntryHandler)
    {
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler = objectDiscoveredHandler ??
                                   throw new ArgumentNullException(nameof(objectDiscoveredHandler));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation,
        WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var googleStorageMessage = (GoogleCloudStorageMessage)storageMessage;
        var client =
            await _clientFactory.CreateGoogleCloudClient(googleStorageMessage.GoogleCloudStorageCredentials,
                cancellationToken).ConfigureAwait(false);

        // Subfolder paths from every batch collect here in arrival order, duplicates included, and
        // are returned in the finished result.
        List<string> subFolders;
        try
        {
            subFolders = [];
            try
            {
                // WithCancellation passes the token to the async enumerator, and the check below
                // also stops work between batches.
                await foreach (ParallelForEachStorageClientData objectsFromStorage in _objectsRetriever.GetObjectsRecursive(client,
                                   googleStorageMessage, discoveryInformation, cancellationToken)
                                   .WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    subFolders.AddRange(objectsFromStorage.objectPath);
                    
                    // Each object is first turned into ObjectInformation for the scan and checked
                    // against workflowMessage.Filters. Filtered objects are skipped without
                    // logging.
                    foreach (Object storageObject in objectsFromStorage.objects)
                    {
                        // Objects outside the workflow's size and date filters are not reported.
                        if (Filtering.ShouldSkipObjectBecauseOfFilters(_objectEntryHandler.CreateObjectInformation(storageObject, scanMessage.Id), workflowMessage.Filters))
                            continue;
                        try
                        {
                            await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(storageObject,
                                googleStorageMessage, scanMessage, ObjectDiscoveryType.Discovery, null,
                                cancellationToken).ConfigureAwait(false);
                        }
                        catch (ObjectDiscoveryException exception)
                        {
                            // Only ObjectDiscoveryException is caught per object. It is logged
                            // with object, storage and scan data in template order, and the loop
                            // moves on without a failure report, unlike Rediscovery.
                            TemplateLog storageMessageLogData = storageMessage.GetLogInfo();
                            TemplateLog scanMessageLogData = scanMessage.GetLogInfo();
                            TemplateLog objectLogData = storageObject.GetLogInfo();
                            Log.Error(exception, $"Exception while processing Google Cloud object {objectLogData.Template} from storage {storageMessageLogData.Template} of scan {scanMessageLogData.Template}", objectLogData.DataObjects.Concat(storageMessageLogData.DataObjects).Concat(scanMessageLogData.DataObjects).ToArray());
                        }
                    }
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Everything else, including errors from listing or filtering, becomes a
                // DiscoveryException naming the storage. Cancellation passes through unwrapped,
                // and so do its subclasses such as TaskCanceledException.
                throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", e);
            }

            // This is reached only after the whole listing, so the state is Completed even if some
            // objects failed one by one.
            return new DiscoveryRequestFinishedInformation(
                discoveryInformation.GetDiscoveryRequestFinishedState(
                    DiscoveryRequestFinishedBasicState.Completed), discoveryInformation.GetFolderDetails(),
                subFolders);
        }
        finally
        {
            // The client is disposed on every exit, including cancellation and the wrapped
            // exception.
            client?.Dispose();
        }
    }
}
