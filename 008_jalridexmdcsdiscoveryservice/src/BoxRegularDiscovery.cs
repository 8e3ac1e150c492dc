/*
 * Regular (full) Box discovery. It crawls the storage with a worker wrapping an items processor
 * created for this storage, and the crawler decides which items reach it. Unlike the real-time
 * variant, it does not first retry failed files. A Box SDK request error is logged and rethrown as
 * StorageDiscoveryException, with the SDK exception as the inner exception.
 */
using jalridex.mdcs.box;
using ServiceLogger = jalridex.mdcs.common.ServiceLogger;

namespace jalridex.mdcs.discovery.service;

internal sealed class BoxRegularDiscovery : BoxDiscovery
{
    private readonly IItemsProcessorFactory _itemsProcessorFactory;
    private readonly IBoxCrawler _boxCrawler;
    
    public BoxRegularDiscovery(IEventBusService eventBus, 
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
        
        try
        {
            // A fresh processor and worker are built on each call from the same factory as the
            // real-time variant. The resulting input type decides whether items are treated as
            // real-time.
            var storageDiscoveryWorker = new StorageDiscoveryWorker(_itemsProcessorFactory.Create(BoxStorageData));
            await _boxCrawler.Crawl(scan, storageDiscoveryWorker, cancellationToken).ConfigureAwait(false);
        }
        catch (BoxSdkRequestException e)
        {
            var errorMessage = $"Failed to start discovery process for storage {BoxStorageData.Name}";
            ServiceLogger.LogError(LoggerName.Discovery, errorMessage);
            // Only BoxSdkRequestException is wrapped; cancellation and other errors pass through
            // unchanged.
            throw new StorageDiscoveryException(errorMessage, e);
        }
    }
}
