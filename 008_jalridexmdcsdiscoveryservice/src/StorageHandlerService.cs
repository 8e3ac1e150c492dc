namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Picks the storage's handler and the kind of discovery: a single file when details are given,
/// one webhook object when metadata is given, real time for a new-files scan, else a full crawl.
/// </summary>
internal sealed class StorageHandlerService : IStorageHandlerService
{
    private readonly IStorageHandlerServiceFactory _storageHandlerServiceFactory;

    public StorageHandlerService(IStorageHandlerServiceFactory storageHandlerServiceFactory)
    {
        _storageHandlerServiceFactory = storageHandlerServiceFactory ?? throw new ArgumentNullException(nameof(storageHandlerServiceFactory));
    }

    public async Task StartDiscovery(DiscoveryData discoveryData, FileDiscoveryDetails? singleFileDetails = null,
        WebHookMetadata? storageHandlerServiceMetadata = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var handler = _storageHandlerServiceFactory.CreateStorageHandler(discoveryData.Storage);

        if (singleFileDetails != null)
            await handler.StartProcessFile(discoveryData, singleFileDetails, cancellationToken).ConfigureAwait(false);
        else if (storageHandlerServiceMetadata != null)
            await handler.StartEventBasedRealTime(discoveryData, storageHandlerServiceMetadata, cancellationToken).ConfigureAwait(false);
        else if (!discoveryData.Scan.ScanType.IsRealTimeProcessing())
            await handler.StartRegular(discoveryData, cancellationToken).ConfigureAwait(false);
        else if (discoveryData.Storage.ScanConfig.NewFilesScanConfig.HandlingType == NewFilesHandlingType.EventBased)
            await handler.StartEventBasedRealTime(discoveryData, cancellationToken: cancellationToken).ConfigureAwait(false);
        else
            await handler.StartRealTime(discoveryData, cancellationToken).ConfigureAwait(false);
    }
}
