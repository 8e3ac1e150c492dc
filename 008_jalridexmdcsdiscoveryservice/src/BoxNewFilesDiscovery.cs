/*
 * Real-time (new files) discovery for a Box storage. It first hands files that failed or were
 * cancelled during earlier real-time scans to the inherited
 * ProcessFailedAndCancelledFilesDuringRtpScan with the storage's core pool id. It then crawls the
 * storage with a worker wrapping an items processor built for this storage. A Box SDK request
 * error during the crawl is logged and rethrown as StorageDiscoveryException, with the SDK
 * exception kept as the inner exception.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using jalridex.mdcs.box;
using ServiceLogger = jalridex.mdcs.common.ServiceLogger;

namespace jalridex.mdcs.discovery.service;

internal sealed class BoxNewFilesDiscovery : BoxDiscovery
{
    private readonly IItemsProcessorFactory _itemsProcessorFactory;
    private readonly IBoxCrawler _boxCrawler;

    public BoxNewFilesDiscovery(IEventBusService eventBus, 
                                IFileProvider fileProvider,
                                IScanProvider scanProvider,
                                IProcessLogService processLogService,
                                BoxStorage boxStorage, 
                                IFileIdentityServiceFactory fileIdentityServiceFactory,
                                IItemsProcessorFactory itemsProcessorFactory,
                                IBoxCrawler boxCrawler,
                                IScanCacheManager scanCacheManager)
        : base(eventBus, 
               fileProvider,
               scanProvider,
               processLogService,
               boxStorage, 
               fileIdentityServiceFactory, 
               scanCacheManager)
    {
        _itemsProcessorFactory = itemsProcessorFactory ?? throw new ArgumentNullException(nameof(itemsProcessorFactory));
        _boxCrawler = boxCrawler ?? throw new ArgumentNullException(nameof(boxCrawler));
    }

    protected override async Task StartDiscoveryProcess(Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // This runs outside the try, so a Box SDK error raised here is not wrapped into
        // StorageDiscoveryException.
        await ProcessFailedAndCancelledFilesDuringRtpScan(scan,BoxStorageData.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);
        try
        {
            // Each call builds a new processor and worker for the current storage; nothing is
            // cached between scans.
            var storageDiscoveryWorker = new StorageDiscoveryWorker(_itemsProcessorFactory.Create(BoxStorageData));
            await _boxCrawler.Crawl(scan, storageDiscoveryWorker, cancellationToken).ConfigureAwait(false);
        }
        catch (BoxSdkRequestException e)
        {
            var errorMessage = $"Failed to start real-time discovery process for storage {BoxStorageData.Name}";
            ServiceLogger.LogError(LoggerName.Discovery, errorMessage);
            // Only BoxSdkRequestException is converted; other exceptions from the crawl propagate
            // unchanged.
            throw new StorageDiscoveryException(errorMessage, e);
        }
    }
}
