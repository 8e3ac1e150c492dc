/*
 * Runs one real-time discovery pass over an Azure Files share. A share client is built from the
 * storage message's credentials, and objects are pulled batch by batch from a recursive retriever.
 * In each batch, objects last modified before the real-time start date are only logged, and only
 * when the log aggregator approves. Newer objects that also pass DateTimeHelper.CooldownHasPassed
 * go to the discovered-object handler. Subfolders reported by every batch are collected and
 * returned with a Completed state.
 */
using Azure.Storage.Files.Shares;
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace jalridex.mdss.discovery.azurefiles.service
{
    internal sealed class PollingRtpDiscovery : IRtpDiscovery
    {
        private readonly IAzureFilesClientFactory _azureFilesClientFactory;
        private readonly IObjectsRetriever _objectsRetriever;
        private readonly ICommonLogAggregator _commonLogAggregator;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

        public PollingRtpDiscovery(
            IAzureFilesClientFactory azureFilesClientFactory,
            IObjectsRetriever objectsRetriever,
            ICommonLogAggregator commonLogAggregator,
            IObjectDiscoveredHandler objectDiscoveredHandler) =>
            (_azureFilesClientFactory, _objectsRetriever, _commonLogAggregator, _objectDiscoveredHandler) =
            (azureFilesClientFactory ?? throw new ArgumentNullException(nameof(azureFilesClientFactory)),
            objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever)),
            commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator)),
            objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler)));

        public async Task<DiscoveryRequestFinishedInformation>
            StartRealTimeDiscovery(
            StorageMessage storageMessage,
            AccountMessage accountMessage,
            ScanMessage scanMessage,
            DiscoveryInformation discoveryInformation,
            WorkflowMessage workflowMessage,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The cast throws if the message is not an AzureFilesStorageMessage, and because it
            // sits before the try, that failure is not wrapped in DiscoveryException.
            AzureFilesStorageMessage message = (AzureFilesStorageMessage)storageMessage;
            ShareClient storageClient = _azureFilesClientFactory.CreateShareClient(message.AzureFilesCredentials, cancellationToken);
            // Collects subfolders from all batches and becomes the third part of the returned
            // result.
            List<string> subFolders = new();
            try
            {
                await foreach ((IEnumerable<AzureFilesObject> azureFiles, IEnumerable<string> objectsSubfolders) in _objectsRetriever.GetObjectsRecursive(storageClient, message, discoveryInformation, cancellationToken))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    subFolders.AddRange(objectsSubfolders);
                    // The batch is materialized once because it is enumerated twice: by the
                    // older-object logging and by the filtered loop below.
                    List<AzureFilesObject> azureFilesList = azureFiles.ToList();
                    await LogOlderNotProcessedObjects(scanMessage, azureFilesList, storageMessage, cancellationToken)
                        .ConfigureAwait(false);
                    // Objects that pass the start-date check but fail the cooldown are neither
                    // logged nor handled in this pass.
                    foreach (AzureFilesObject azureFile in azureFilesList.Where(o => WasModifiedAfterRtpStartTime(o, scanMessage)))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        try
                        {
                            // An ObjectDiscoveryException here is logged and the loop moves on to
                            // the next object. Any other exception leaves both loops and reaches
                            // the outer catch.
                            await _objectDiscoveredHandler
                                .HandleObjectDiscoveryFinished(azureFile, message, scanMessage, ObjectDiscoveryType.Discovery, cancellationToken)
                                .ConfigureAwait(false);
                        }
                        catch (ObjectDiscoveryException e)
                        {
                            var storageLogInfo = storageMessage.GetLogInfo();
                            var azureFileLogInfo = azureFile.GetLogInfo();
                            var scanLogInfo = scanMessage.GetLogInfo();
                            // The three templates are joined in file, storage, scan order, and
                            // their DataObjects are concatenated in the same order so each
                            // placeholder lines up with its value.
                            Serilog.Log.Error(e,
                                $"Exception while processing Azure File object {azureFileLogInfo.Template} " +
                                $"from storage {storageLogInfo.Template} in RTP scan {scanLogInfo.Template}",
                                azureFileLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
                        }
                    }
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Thanks to the filter, cancellation escapes unwrapped. Every other failure,
                // including errors from the retriever, is rethrown with the storage name and the
                // original as inner exception.
                throw new DiscoveryException($"Exception while discovering storage " +
                    $"{storageMessage.Name}", e);
            }

            // This is reached only after the retriever is exhausted without an escaping exception,
            // which is why the state is always Completed.
            return new DiscoveryRequestFinishedInformation(
                discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed),
                discoveryInformation.GetFolderDetails(),
                subFolders);
        }

        /// <summary>
        /// An object counts as new when its LastModified is at or after StartDate, so one dated
        /// exactly at StartDate qualifies. It must also satisfy CooldownHasPassed, measured from
        /// the current UTC time with 10 as the cooldown argument.
        /// </summary>
        private static bool WasModifiedAfterRtpStartTime(AzureFilesObject azureFilesObject, ScanMessage scanMessage) =>
            azureFilesObject.LastModified >= scanMessage.ScanConfig.RealTimeScanConfig.StartDate &&
                DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, azureFilesObject.LastModified, 10);

        private async Task LogOlderNotProcessedObjects(
            ScanMessage scanMessage,
            IEnumerable<AzureFilesObject> azureFilesObjects,
            StorageMessage storageMessage,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // This filter is lazy and is evaluated by the foreach below. LastModified is converted
            // to UTC before comparing it with StartDate.
            IEnumerable<AzureFilesObject> notProcessedObjects = azureFilesObjects
                .Where(azureFile => azureFile.LastModified.ToUniversalTime() < scanMessage.ScanConfig.RealTimeScanConfig.StartDate);
            foreach (AzureFilesObject azureFile in notProcessedObjects)
            {
                cancellationToken.ThrowIfCancellationRequested();

                string logMessage =
                    $"Object ({azureFile.Path}, {azureFile.Size}) was added before Real Time Processing started on {scanMessage.ScanConfig.RealTimeScanConfig.StartDate}";
                // The key joins the scan id and the file path, so repeated sightings of the same
                // object in the same scan are checked under one key. The aggregator's answer
                // decides whether this pass writes the message.
                if (await _commonLogAggregator.ShouldLog($"{scanMessage.Id}{azureFile.Path}", nameof(LogOlderNotProcessedObjects), logMessage, cancellationToken).ConfigureAwait(false))
                {
                    var azureFileLogInfo = azureFile.GetLogInfo();
                    var storageLogInfo = storageMessage.GetLogInfo();
                    // The doubled braces leave a literal {realTimeScanStartDate} placeholder in
                    // the template. It is filled by the StartDate appended last to the value
                    // array.
                    Serilog.Log.Information(
                        $"Object {azureFileLogInfo.Template} from storage {storageLogInfo.Template} was added before Real Time Processing " +
                        $"started on {{realTimeScanStartDate}}",
                        azureFileLogInfo.DataObjects.Concat(storageLogInfo.DataObjects)
                            .Append(scanMessage.ScanConfig.RealTimeScanConfig.StartDate).ToArray());
                }
            }
        }
    }
}
