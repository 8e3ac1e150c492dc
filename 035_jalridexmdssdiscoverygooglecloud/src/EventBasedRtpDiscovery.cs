/*
 * Processes one real-time storage event for a Google Cloud object. It unpacks two layers of JSON
 * metadata to get the object path and checks that path against the configured folder. It then
 * fetches the object's details with a newly created storage client and passes either those details
 * or a failure reason to the discovered-object handler. Each normal return hands back the same
 * result, built before any checks, so problems are reported through the handler rather than
 * through the return value.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Storage.v1.Data;
using Google.Cloud.Storage.V1;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.googlecloud;
using Serilog;
using Object = Google.Apis.Storage.v1.Data.Object;

namespace jalridex.mdss.discovery.googlecloud.service
{
    internal sealed class EventBasedRtpDiscovery : IRtpDiscovery
    {
        private readonly IGoogleCloudClientFactory _clientFactory;
        private readonly ISingleObjectRetriever _singleObjectRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly ICommonLogAggregator _commonLogAggregator;

        public EventBasedRtpDiscovery(
            IGoogleCloudClientFactory clientFactory,
            ISingleObjectRetriever singleObjectRetriever,
            IObjectDiscoveredHandler objectDiscoveredHandler,
            ICommonLogAggregator commonLogAggregator)
        {
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _singleObjectRetriever =
                singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
            _objectDiscoveredHandler =
                objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
            _commonLogAggregator =
                commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        }

        /// <summary>
        /// Cancellation, a non-Google storage message, or an exception other than
        /// ObjectDiscoveryException escapes to the caller instead of being reported as a failed
        /// discovery.
        /// </summary>
        public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(
            StorageMessage storageMessage,
            AccountMessage accountMessage,
            ScanMessage scanMessage,
            DiscoveryInformation discoveryInformation,
            WorkflowMessage workflowMessage,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The finished state depends only on the incoming discovery information, so it is
            // computed once and returned unchanged on every branch.
            var result = new DiscoveryRequestFinishedInformation(discoveryInformation.GetDiscoveryRequestFinishedState());

            // Other kinds of discovery information return at once, without any failure being
            // reported to the handler.
            if (discoveryInformation is not ObjectDiscoveryInformation googleCloudDiscoveryInformation)
            {
                return result;
            }

            // The metadata is nested: ObjectMetadata is JSON for EventBasedDiscoveryInformation,
            // whose EventMetadata field is itself a JSON string holding the object path.
            var objectMetadata = JsonParser<EventBasedDiscoveryInformation>.Deserialize(googleCloudDiscoveryInformation.ObjectMetadata);

            // With no outer metadata there is no object id to report against, so this return is
            // silent.
            if (objectMetadata == null)
            {
                return result;
            }

            var objectEventMetadata = JsonParser<ObjectEventMetadata>.Deserialize(objectMetadata.EventMetadata);

            if (objectEventMetadata?.ObjectPath == null)
            {
                Log.Error("Unable to start event based discovery because no discovery information has been received. ObjectId: {objectId}", objectMetadata.ObjectId);

                // The path is unknown here, so the failure is reported with an empty path.
                await HandleObjectDiscoveryFailed(scanMessage, string.Empty, objectMetadata.ObjectId, "Failed to deserialize event metadata", cancellationToken).ConfigureAwait(false);

                return result;
            }

            // Direct cast: a storage message of another type throws InvalidCastException here.
            var googleStorageMessage = (GoogleCloudStorageMessage) storageMessage;

            // An empty or whitespace folder location accepts every path; otherwise the match is an
            // ordinal, case-sensitive prefix test, so folder "logs/" accepts "logs/a.txt" but not
            // "Logs/a.txt".
            if (string.IsNullOrWhiteSpace(googleStorageMessage.GoogleCloudStorageSource.FolderLocation) ||
                objectEventMetadata.ObjectPath.StartsWith(googleStorageMessage.GoogleCloudStorageSource.FolderLocation, StringComparison.Ordinal))
            {
                try
                {
                    Object objectDetails;

                    // The client stays open until the handler call finishes and is disposed when
                    // the using block ends, including on early return or exception.
                    using (StorageClient client = await _clientFactory.CreateGoogleCloudClient(googleStorageMessage.GoogleCloudStorageCredentials, cancellationToken).ConfigureAwait(false))
                    {
                        objectDetails = await _singleObjectRetriever.GetSingleObject(client, googleStorageMessage, objectEventMetadata.ObjectPath, cancellationToken).ConfigureAwait(false);
                        
                        // A null from the retriever is taken to mean the path is a folder or an
                        // empty object.
                        if (objectDetails == null)
                        {
                            await LogObjectIsFolderOrEmpty(scanMessage.Id, objectEventMetadata.ObjectPath, storageMessage, cancellationToken).ConfigureAwait(false);
                            
                            await HandleObjectDiscoveryFailed(scanMessage, objectEventMetadata.ObjectPath, objectMetadata.ObjectId, "Object is folder or empty", cancellationToken).ConfigureAwait(false);

                            return result;
                        }

                        await _objectDiscoveredHandler.HandleObjectDiscoveryFinished(
                            objectDetails,
                            googleStorageMessage,
                            scanMessage,
                            ObjectDiscoveryType.Discovery,
                            objectMetadata.ObjectId,
                            cancellationToken).ConfigureAwait(false);
                    }
                }
                catch (ObjectDiscoveryException ex)
                {
                    // Only ObjectDiscoveryException is caught, logged, and turned into a failure
                    // report; the handler call and client creation can also raise it here.
                    TemplateLog storageLogInfo = storageMessage.GetLogInfo();
                    TemplateLog scanMessageLogInfo = scanMessage.GetLogInfo();
                    // Argument order must match the placeholders: the two Prepends put objectPath
                    // first and objectId second, followed by the storage values and then the scan
                    // values.
                    Log.Error(ex, $"Exception while processing Google Cloud object {{objectPath}} with ID {{objectId}} from storage {storageLogInfo.Template} in RTP scan {scanMessageLogInfo.Template}",
                        storageLogInfo.DataObjects.Concat(scanMessageLogInfo.DataObjects).Prepend(objectMetadata.ObjectId).Prepend(objectEventMetadata.ObjectPath)
                            .ToArray());

                    await HandleObjectDiscoveryFailed(scanMessage,
                        objectEventMetadata.ObjectPath,
                        objectMetadata.ObjectId,
                        $"Exception while processing the object. {ex.Message}",
                        cancellationToken).ConfigureAwait(false);

                }
            }
            else
            {
                Log.Debug("Object path is not part of the storage configuration. ObjectId: {objectId}", objectMetadata.ObjectId);

                await HandleObjectDiscoveryFailed(scanMessage, objectEventMetadata.ObjectPath, objectMetadata.ObjectId, "Object path is not part of the storage configuration", cancellationToken).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Writes an informational log that the log aggregator can suppress, so repeated events for
        /// the same scan and path need not flood the log.
        /// </summary>
        private async Task LogObjectIsFolderOrEmpty(string scanId, string objectPath, StorageMessage storageMessage, CancellationToken cancellationToken)
        {
            var objectIsFolderErrorMessage = $"Path {objectPath} in storage {storageMessage.Name} is folder or empty.";
            
            // The key joins the scan id and path without a separator, so it identifies one path
            // within one scan.
            string objectIsFolderKey = $"{scanId}{objectPath}";

            // The aggregator receives the plain message text, while the structured log below uses
            // the storage message's own template and values.
            if (await _commonLogAggregator.ShouldLog(objectIsFolderKey, nameof(LogObjectIsFolderOrEmpty), objectIsFolderErrorMessage, cancellationToken).ConfigureAwait(false))
            {
                TemplateLog logInfo = storageMessage.GetLogInfo();
            
                Log.Information("Path {objectPath} in storage " + logInfo.Template + " is folder or empty.",
                    logInfo.DataObjects.Prepend(objectPath).ToArray());
            }
        }

        /// <summary>
        /// Sends every failed-discovery report with the Discovery failure type. The second field of
        /// the failure information is always null from here.
        /// </summary>
        private async Task HandleObjectDiscoveryFailed(
            ScanMessage scanMessage,
            string objectPath,
            string objectId,
            string reason, 
            CancellationToken cancellationToken)
        {
            // A cancelled token throws before reporting, so cancellation during a failure path
            // produces no report.
            cancellationToken.ThrowIfCancellationRequested();

            await _objectDiscoveredHandler.HandleObjectDiscoveryFailed(
                scanMessage,
                new ObjectDiscoveryFailedInformation(objectPath, null, objectId),
                ObjectDiscoveryFailedType.Discovery,
                reason,
                cancellationToken).ConfigureAwait(false);
        }
    }
}
