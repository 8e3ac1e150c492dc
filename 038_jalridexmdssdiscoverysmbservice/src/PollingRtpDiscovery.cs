/*
 * Runs one polling real-time pass over an SMB share. It opens a gRPC discovery client from the
 * storage's credentials and source, then pages through the objects the retriever yields. Each page
 * is handed as a batch to the handling strategy chosen by the process-wide RTP handling setting.
 * Sub-folders from every page are collected and returned with the completed state. Unlike
 * RegularDiscovery, this pass applies no workflow filters.
 */
using jalridex.mdss.discovery;
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class PollingRtpDiscovery : IRtpDiscovery
{
    private readonly IGrpcClientFactory _clientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IDiscoveryHandlingFactory _processingHandlingFactory;

    public PollingRtpDiscovery(
        IGrpcClientFactory clientFactory,
        IObjectsRetriever objectsRetriever,
        IDiscoveryHandlingFactory processingHandlingFactory)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _processingHandlingFactory = processingHandlingFactory ?? throw new ArgumentNullException(nameof(processingHandlingFactory));
    }

    public async Task<DiscoveryRequestFinishedInformation> StartRealTimeDiscovery(StorageMessage storageMessage,
        AccountMessage accountMessage, ScanMessage scanMessage, DiscoveryInformation discoveryInformation,
        WorkflowMessage workflowMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The cast sits outside the try, so a non-SMB StorageMessage throws InvalidCastException
        // unwrapped, before any client exists.
        var smbStorage = (SmbStorageMessage) storageMessage;

        var client = _clientFactory.CreateGrpcDiscoveryClient(smbStorage.GrpcCredentials, smbStorage.GrpcSource);

        // await using disposes the client on every exit, including the wrapped exception and
        // cancellation.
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

                    // A new strategy is created for every batch, while the setting it is chosen by
                    // was read once per process.
                    await _processingHandlingFactory.CreateProcessingHandlingStrategy(EnvironmentVariable
                        .SmbRtpHandlingEnv).Process(smbObjects, smbStorage, scanMessage, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The filter lets cancellation through unchanged. Any other failure, from the
                // retriever or the strategy, becomes a DiscoveryException naming the storage, and
                // the sub-folders gathered so far are dropped.
                throw new DiscoveryException($"Exception while discovering storage {storageMessage.Name}", e);
            }

            return new DiscoveryRequestFinishedInformation(
                discoveryInformation.GetDiscoveryRequestFinishedState(DiscoveryRequestFinishedBasicState.Completed), discoveryInformation.GetFolderDetails(), subFolders);
        }
    }
}
