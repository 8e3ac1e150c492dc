/*
 * Runs a full listing of a storage for instant and scheduled scans. It walks the objects page by
 * page, collects each page's sub-folders, and passes every object that survives the workflow
 * filters to the discovered-object handler. An ObjectDiscoveryException for one object is logged,
 * and the loop goes on. Any other non-cancellation error is wrapped in DiscoveryException. The
 * result carries the finished state and folder details from the discovery information, together
 * with all the sub-folders that were collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.discovery.amazonsdk.service;
using Serilog;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class RegularDiscovery : IDiscovery
{
    private readonly IAmazonClientFactory _amazonClientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly IObjectEntryHandler _objectEntryHandler;

    public RegularDiscovery(
        IAmazonClientFactory amazonClientFactory,
        IObjectsRetriever objectsRetriever,
        IObjectDiscoveredHandler objectDiscoveredHandler,
        IObjectEntryHandler objectEntryHandler
    )
    {
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler = objectDiscoveredHandler ??
                                   throw new ArgumentNullException(nameof(objectDiscoveredHandler));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(
        StorageMessage storageMessage,
        AccountMessage accountMessage,
        ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation,
        WorkflowMessage workflowMessage,
        CancellationToken cancellationToken = default
    )
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Sub-folders build up across all pages and are returned only when the walk ends.
        var subFolders = new List<string>();
        // The cast and the client creation sit outside the try block, so their exceptions are not
        // wrapped in DiscoveryException.
        var amazonStorageMessage = (AmazonSdkStorageMessage)storageMessage;

        var amazonClient = _amazonClientFactory.CreateAmazonS3Client(amazonStorageMessage.AmazonSdkCredentials, cancellationToken);

        try
        {
            // WithCancellation passes the token to the async enumerator as well.
            var objectsRetrieverEnumerable = _objectsRetriever
                .GetObjectsRecursive(amazonClient, amazonStorageMessage, discoveryInformation, cancellationToken)
                .WithCancellation(cancellationToken)
                .ConfigureAwait(false);

            await foreach (var (amazonObjectsPage, subFoldersPage) in objectsRetrieverEnumerable)
            {
                // Cancellation is checked once per page and again once per object.
                cancellationToken.ThrowIfCancellationRequested();

                subFolders.AddRange(subFoldersPage);
                
                // A null page would throw NullReferenceException here, and the outer catch would
                // wrap it as DiscoveryException.
                foreach (var amazonObject in amazonObjectsPage!)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Objects outside the workflow's size and date filters are not reported.
                    if (Filtering.ShouldSkipObjectBecauseOfFilters(_objectEntryHandler.CreateObjectInformation(amazonObject, scanMessage.Id), workflowMessage.Filters))
                        continue;
                    // Each object has its own try block, so one failing object does not stop the
                    // rest of the page.
                    try
                    {
                        // A regular listing reports the type Discovery, with no object id.
                        await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(amazonObject
                            , amazonStorageMessage
                            , scanMessage
                            , ObjectDiscoveryType.Discovery
                            , null
                            , cancellationToken
                        ).ConfigureAwait(false);
                    }
                    catch (ObjectDiscoveryException e)
                    {
                        var storageMessageLogData = storageMessage.GetLogInfo();
                        var s3ObjectLogData = amazonObject.GetLogInfo();
                        var scanMessageLogData = scanMessage.GetLogInfo();

                        Log.Error(e,
                            $"Exception while processing Amazon SDK object {s3ObjectLogData.Template} from storage {storageMessageLogData.Template} of scan {scanMessageLogData.Template}",
                            s3ObjectLogData.DataObjects
                                .Concat(storageMessageLogData.DataObjects)
                                .Concat(scanMessageLogData.DataObjects).ToArray());
                    }
                }
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException and its subtypes pass unwrapped, so
            // callers can tell cancellation apart from failure.
            throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", e);
        }

        // The finished state and folder details come from the discovery information, not from the
        // listing.
        return new DiscoveryRequestFinishedInformation(
            discoveryInformation.GetDiscoveryRequestFinishedState(), discoveryInformation.GetFolderDetails(),
            subFolders);
    }
}
