/*
 * Builds the three kinds of Box storage discovery from one set of services injected at
 * construction. Each create method takes the BoxStorage to scan and passes it, with the stored
 * services, into a new discovery instance, so calls share nothing but those services. The regular
 * and new-files paths each build their own items processor factory and a BoxCrawler bound to the
 * storage. The new-files path also attaches a log aggregator to its crawler. The single-file path
 * skips the crawler and processor and takes the caller's file details instead.
 */
using System;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service
{
    public sealed class BoxDiscoveryFactory : IBoxDiscoveryFactory
    {
        private readonly IScanProvider _scanProvider;
        private readonly IBoxClientFactory _boxClientFactory;
        private readonly IEventBusService _eventBus;
        private readonly IFileProvider _fileProvider;
        private readonly logging.client.IProcessLogService _processLogService;
        private readonly ILogAggregatorFactory _logAggregatorFactory;
        private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;
        private readonly IBoxRequestsFactory _boxRequestsFactory;
        private readonly IScanCacheManager _scanCacheManager;

        /// <summary>
        /// Every dependency is required, so a null argument throws ArgumentNullException here
        /// rather than inside a later discovery run.
        /// </summary>
        public BoxDiscoveryFactory(IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider,
            IFileIdentityServiceFactory fileIdentityServiceFactory, logging.client.IProcessLogService processLogService,
            ILogAggregatorFactory logAggregatorFactory, IBoxClientFactory boxClientFactory,
            IBoxRequestsFactory boxRequestsFactory, IScanCacheManager scanCacheManager)
        {
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
            _logAggregatorFactory =
                logAggregatorFactory ?? throw new ArgumentNullException(nameof(logAggregatorFactory));
            _fileIdentityServiceFactory =
                fileIdentityServiceFactory ?? throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
            _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
            _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
            _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
        }

        /// <summary>
        /// This is the full-scan path. A new items processor factory and crawler are built on each
        /// call, so two discoveries for the same storage never share a crawler instance.
        /// </summary>
        public IStorageDiscovery CreateBoxRegularDiscovery(BoxStorage boxStorage)
        {
            var itemsProcessorFactory =
                new StorageItemsProcessorFactory(_eventBus, _fileProvider, _fileIdentityServiceFactory,
                    _processLogService);

            var boxCrawler = new BoxCrawler(_boxRequestsFactory, _boxClientFactory, boxStorage);

            return new BoxRegularDiscovery(_eventBus, _fileProvider, _scanProvider, _processLogService, boxStorage,
                _fileIdentityServiceFactory, itemsProcessorFactory, boxCrawler, _scanCacheManager);
        }

        public IStorageDiscovery CreateBoxNewFilesDiscovery(BoxStorage boxStorage)
        {
            // The aggregator is requested under the fixed name "boxRtpLog" on each call and is
            // only set on the crawler here. The regular path leaves the crawler's LogAggregator
            // unassigned.
            var logAggregator = _logAggregatorFactory.CreateLogAggregator("boxRtpLog");
            var itemsProcessorFactory =
                new StorageItemsProcessorFactory(_eventBus, _fileProvider, _fileIdentityServiceFactory,
                    _processLogService);

            var boxCrawler = new BoxCrawler(_boxRequestsFactory, _boxClientFactory, boxStorage)
            {
                LogAggregator = logAggregator
            };

            return new BoxNewFilesDiscovery(_eventBus, _fileProvider, _scanProvider, _processLogService, boxStorage,
                _fileIdentityServiceFactory, itemsProcessorFactory, boxCrawler, _scanCacheManager);
        }

        /// <summary>
        /// The single-file path builds no crawler or items processor. The caller's file details go
        /// straight into the discovery.
        /// </summary>
        public IStorageDiscovery CreateBoxProcessFileDiscovery(BoxStorage boxStorage,
            BoxFileDiscoveryDetails boxDetails)
        {
            return new BoxProcessFileDiscovery(_eventBus, _fileProvider, _scanProvider, boxDetails, _processLogService,
                boxStorage, _fileIdentityServiceFactory, _scanCacheManager);
        }
    }
}
