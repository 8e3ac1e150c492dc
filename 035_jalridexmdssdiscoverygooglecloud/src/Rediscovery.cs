/*
 * Re-examines one previously known object instead of listing the storage. The object's identity
 * comes from JSON in ObjectDiscoveryInformation.ObjectMetadata. The object is fetched through
 * ISingleObjectRetriever and passed to IObjectDiscoveredHandler as a Rediscovery with the object's
 * Id. If handling throws ObjectDiscoveryException, the object is reported as failed instead. The
 * finished-state result is built first and returned from each path that does not throw.
 */
using System.Linq;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;
using jalridex.mdss.googlecloud;
using Serilog;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace jalridex.mdss.discovery.googlecloud.service;

internal sealed class Rediscovery : IDiscovery
{
    private readonly IGoogleCloudClientFactory _clientFactory;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

    public Rediscovery(IGoogleCloudClientFactory clientFactory, ISingleObjectRetriever singleObjectRetriever,
        IObjectDiscoveredHandler objectDiscoveredHandler)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _singleObjectRetriever =
            singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _objectDiscoveredHandler =
            objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
    }
    public async Task<DiscoveryRequestFinishedInformation> StartDiscovery(StorageMessage storageMessage, AccountMessage accountMessage, ScanMessage scanMessage,
        DiscoveryInformation discoveryInformation, WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The result does not depend on the object's outcome, so early returns and handled
        // failures all report the same finished state.
        var result = new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState());

        // Requests without object metadata end here before any client is created, so no Google
        // Cloud connection is opened for them.
        if (discoveryInformation is not ObjectDiscoveryInformation objectDiscoveryInformation
            || string.IsNullOrWhiteSpace(objectDiscoveryInformation.ObjectMetadata))
        {
            return result;
        }
            
        ObjectInformation? objectInformation = JsonParser<ObjectInformation>.Deserialize(objectDiscoveryInformation.ObjectMetadata, null);

        if (objectInformation is null)
        {
            return result;
        }
            
        // The cast throws InvalidCastException for any other StorageMessage type. The credentials
        // it exposes are used to build the client.
        var googleStorageMessage = (GoogleCloudStorageMessage)storageMessage;
        var client = await _clientFactory.CreateGoogleCloudClient(googleStorageMessage.GoogleCloudStorageCredentials, cancellationToken).ConfigureAwait(false);
        try
        {
            var objectInformationLogData = objectInformation.GetLogInfo();
            try
            {
                // The object is looked up by the Path from the metadata. A null result is logged
                // as empty and ends the request without reporting a failure.
                Object? storageObject = await _singleObjectRetriever.GetSingleObject(client, googleStorageMessage, objectInformation.Path, cancellationToken).ConfigureAwait(false);

                if (storageObject is null)
                {
                    Log.Information($"{objectInformationLogData.Template} is empty.", objectInformationLogData.DataObjects);
                    return result;
                }

                await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(storageObject, googleStorageMessage, scanMessage,
                    ObjectDiscoveryType.Rediscovery, objectInformation.Id, cancellationToken).ConfigureAwait(false);
            }
            catch (ObjectDiscoveryException exception)
            {
                TemplateLog storageMessageLogData = storageMessage.GetLogInfo();
                TemplateLog scanMessageLogData = scanMessage.GetLogInfo();
                // The argument arrays are joined in the same order as their templates appear in
                // the message: object, storage, scan. Any other exception type is not caught and
                // propagates after the client is disposed.
                Log.Error(exception, $"Exception while processing Google Cloud object {objectInformationLogData.Template} from storage {storageMessageLogData.Template} of scan {scanMessageLogData.Template}.", objectInformationLogData.DataObjects.Concat(storageMessageLogData.DataObjects).Concat(scanMessageLogData.DataObjects).ToArray());
                // The failure record carries the Path and Hash from the metadata, because no
                // fetched object exists to describe it.
                await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(scanMessage,
                    new ObjectDiscoveryFailedInformation(objectInformation.Path, objectInformation.Hash),
                    ObjectDiscoveryFailedType.Rediscovery, exception.Message, cancellationToken).ConfigureAwait(false);
            }

            return result;
        }
        finally
        {
            client?.Dispose();
        }
    }
}
