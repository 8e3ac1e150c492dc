/*
 * Walks an SMB share for instant and scheduled scans. A gRPC client is opened from the storage's
 * credentials and source, and the retriever yields pages of objects with their sub-folders. Each
 * object that passes the workflow filters goes to the discovery handler as
 * ObjectDiscoveryType.Discovery. Sub-folders from all pages are returned with the completed state.
 * A failure on one object is only logged and the walk continues, while any other failure ends the
 * walk as a DiscoveryException.
 */
using jalridex.mdss.discovery;
using jalridex.mdss.grpc.client;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class RegularDiscovery : IDiscovery
{
    private readonly IGrpcClientFactory _clientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveryHandler _objectDiscoveryHandler;
    private readonly IObjectEntryHandler _objectEntryHandler;

    public RegularDiscovery(IGrpcClientFactory clientFactory, IObjectsRetriever objectsRetriever,
        IObjectDiscoveryHandler objectDiscoveryHandler, IObjectEntryHandler objectEntryHandler)
    {
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveryHandler = objectDiscoveryHandler ?? throw new ArgumentNullException(nameof(objectDiscoveryHandler));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(
        StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation,
        WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The cast sits outside the try, so a non-SMB storage throws InvalidCastException
        // unwrapped.
        var smbStorage = (SmbStorageMessage) storageMessage;

        var client = _clientFactory.CreateGrpcDiscoveryClient(smbStorage.GrpcCredentials, smbStorage.GrpcSource);

        // The client is disposed when the walk ends, whether by return, exception or cancellation.
        await using (client)
        {
            List<string> subFolders = new();
            try
            {
                await foreach (var (smbObjects, subFodlers) in _objectsRetriever.GetObjects(client,
                                   discoveryInformation, cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    subFolders.AddRange(subFodlers);

                    foreach (var smbObject in smbObjects)
                    {
                        // Cancellation is checked per page and again per object, so a cancelled
                        // scan stops before the next handler call rather than at the end of the
                        // page.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Objects outside the workflow's size and date filters are not reported.
                        if (Filtering.ShouldSkipObjectBecauseOfFilters(_objectEntryHandler.CreateObjectInformation(smbObject, scanMessage.Id), workflowMessage.Filters))
                            continue;

                        // Only ObjectDiscoveryException is contained per object. Unlike
                        // Rediscovery, no failure is reported to the handler, only an error log
                        // with the object, storage and scan values in template order.
                        try
                        {
                            await _objectDiscoveryHandler.HandleDiscoveredObject(smbObject, smbStorage, scanMessage,
                                    ObjectDiscoveryType.Discovery, cancellationToken)
                                .ConfigureAwait(false);
                        }
                        catch (ObjectDiscoveryException ex)
                        {
                            var storageMessageLogData = storageMessage.GetLogInfo();
                            var objectInformationLogData = smbObject.GetLogInfo();
                            var scanMessageLogData = scanMessage.GetLogInfo();

                            Log.Error(ex,
                                "Exception while processing SMB object " + objectInformationLogData.Template +
                                " from storage " +
                                storageMessageLogData.Template + " of scan " + scanMessageLogData.Template, objectInformationLogData.DataObjects.Concat(storageMessageLogData.DataObjects).Concat(scanMessageLogData.DataObjects).ToArray());
                        }
                    }
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The filter lets OperationCanceledException reach the caller unchanged.
                // Everything else, including exceptions from filtering or CreateObjectInformation,
                // is wrapped with the storage name, and the collected sub-folders are lost.
                throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", e);
            }

            return new DiscoveryRequestFinishedInformation(
                discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed), discoveryInformation.GetFolderDetails(), subFolders);
        }
    }
}
