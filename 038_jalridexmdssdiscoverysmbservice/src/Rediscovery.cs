/*
 * Rediscovers one known SMB object. The request's object metadata is parsed into
 * ObjectInformation, then the object is fetched again through a gRPC client and passed to the
 * discovery handler. If that fails, the failure is reported to the handler instead. Every return
 * gives the same FileDiscovered result built up front, whether the object was found, missing,
 * unparsable or failed. Only ObjectDiscoveryException is caught, so other exceptions propagate
 * unwrapped, unlike in RegularDiscovery.
 */
using jalridex.mdcs.common;
using jalridex.mdss.grpc.client;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class Rediscovery : IDiscovery
{
    private readonly IGrpcClientFactory _clientFactory;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly IObjectDiscoveryHandler _objectDiscoveryHandler;

    public Rediscovery(IGrpcClientFactory clientFactory, ISingleObjectRetriever singleObjectRetriever,
        IObjectDiscoveryHandler objectDiscoveryHandler)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _objectDiscoveryHandler = objectDiscoveryHandler ?? throw new ArgumentNullException(nameof(objectDiscoveryHandler));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(
        StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var result = DiscoveryRequestFinishedInformation.FileDiscovered(discoveryInformation);

        // A request that is not an object request, or whose metadata is blank, returns early
        // without opening a client.
        if (discoveryInformation is not ObjectDiscoveryInformation objDiscoveryInfo ||
            string.IsNullOrWhiteSpace(objDiscoveryInfo.ObjectMetadata))
            return result;

        // The metadata is used twice: parsed here for logging, id, path and hash, and passed raw
        // to the single-object retriever.
        var objectInformation = JsonParser<ObjectInformation>.Deserialize(objDiscoveryInfo.ObjectMetadata);
        if (objectInformation == null)
            return result;

        // The cast comes after the early returns, so requests that return early never need SMB
        // storage.
        var smbStorage = (SmbStorageMessage) storageMessage;
        var client = _clientFactory.CreateGrpcDiscoveryClient(smbStorage.GrpcCredentials, smbStorage.GrpcSource);

        await using (client)
        {
            var objectInformationLogData = objectInformation.GetLogInfo();
            try
            {
                var smbObject = await _singleObjectRetriever.GetSingleObject(client, objDiscoveryInfo.ObjectMetadata,
                    cancellationToken).ConfigureAwait(false);

                // A null object is logged at information level and still counts as discovered. No
                // failure is reported.
                if (smbObject == null)
                {
                    Log.Information("Object " + objectInformationLogData.Template + " is empty.",
                        objectInformationLogData.DataObjects);
                    return result;
                }

                // Reported with the request's object discovery type (Rediscovery unless given), whereas a
                // regular scan uses Discovery for the same handler.
                await _objectDiscoveryHandler.HandleDiscoveredObject(smbObject, smbStorage, scanMessage,
                    discoveryInformation.GetObjectDiscoveryType() ?? ObjectDiscoveryType.Rediscovery, cancellationToken, objectInformation.Id).ConfigureAwait(false);
            }
            catch (ObjectDiscoveryException ex)
            {
                var storageMessageLogData = storageMessage.GetLogInfo();
                var scanMessageLogData = scanMessage.GetLogInfo();

                // Values are joined in the order the templates appear in the message (object,
                // storage, scan), so each one matches its placeholder.
                var combinedProps = objectInformationLogData.DataObjects
                    .Concat(storageMessageLogData.DataObjects)
                    .Concat(scanMessageLogData.DataObjects)
                    .ToArray();

                Log.Error(ex,
                    $"Exception while processing SMB object {objectInformationLogData.Template} from storage {storageMessageLogData.Template} of scan {scanMessageLogData.Template}.",
                    combinedProps);

                // The path and hash come from the request metadata, because the fetched object is
                // scoped to the try block.
                await _objectDiscoveryHandler.HandleObjectDiscoveryFailed(scanMessage,
                    new ObjectDiscoveryFailedInformation(objectInformation.Path, objectInformation.Hash), ObjectDiscoveryFailedType.Rediscovery,
                    ex.Message, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }
    }
}
