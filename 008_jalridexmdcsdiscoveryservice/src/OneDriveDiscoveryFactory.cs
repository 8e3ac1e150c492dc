/*
 * Builds OneDrive discovery for full scans, new-files scans and single-file processing, each bound
 * to one OneDriveStorage. Every create method first asks the explorer factory for a new set of
 * user, group and site explorers that share one file explorer. It then passes those, together with
 * the injected services, into the discovery. Only the new-files path adds a log aggregator, and
 * only the single-file path takes file details from the caller. Nothing is cached between calls,
 * so each discovery gets its own explorers.
 */
using System;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service
{
    public sealed class OneDriveDiscoveryFactory : IOneDriveDiscoveryFactory
    {
        private readonly IExplorerFactory _explorerFactory;
        private readonly IScanProvider _scanProvider;
        private readonly IEventBusService _eventBus;
        private readonly IFileProvider _fileProvider;
        private readonly logging.client.IProcessLogService _processLogService;
        private readonly common.ILogAggregatorFactory _logAggregatorFactory;
        private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;
        private readonly IScanCacheManager _scanCacheManager;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException here.
        /// </summary>
        public OneDriveDiscoveryFactory(IEventBusService eventBus, IFileProvider fileProvider,
            IScanProvider scanProvider, IFileIdentityServiceFactory fileIdentityServiceFactory,
            logging.client.IProcessLogService processLogService,
            common.ILogAggregatorFactory logAggregatorFactory, IExplorerFactory explorerFactory,
            IScanCacheManager scanCacheManager)
        {
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
            _logAggregatorFactory =
                logAggregatorFactory ?? throw new ArgumentNullException(nameof(logAggregatorFactory));
            _fileIdentityServiceFactory =
                fileIdentityServiceFactory ?? throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
            _explorerFactory = explorerFactory ?? throw new ArgumentNullException(nameof(explorerFactory));
            _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
        }

        public IStorageDiscovery CreateOneDriveRegularDiscovery(OneDriveStorage oneDriveStorage)
        {
            var (oneDriveUserExplorer, oneDriveGroupExplorer, oneDriveSiteExplorer) =
                CreateOneDriveDataExplorers(oneDriveStorage);
            return new OneDriveRegularDiscovery(_eventBus, _fileProvider, _scanProvider, oneDriveUserExplorer,
                oneDriveGroupExplorer,
                oneDriveSiteExplorer, _processLogService, oneDriveStorage, _fileIdentityServiceFactory,
                _scanCacheManager);
        }

        /// <summary>
        /// The aggregator is requested under the fixed name "oneDriveRtpLog" after the explorers
        /// are built. Each call asks the log aggregator factory again.
        /// </summary>
        public IStorageDiscovery CreateOneDriveNewFilesDiscovery(OneDriveStorage oneDriveStorage)
        {
            var (oneDriveUserExplorer, oneDriveGroupExplorer, oneDriveSiteExplorer) =
                CreateOneDriveDataExplorers(oneDriveStorage);
            var logAggregator = _logAggregatorFactory.CreateLogAggregator("oneDriveRtpLog");
            return new OneDriveNewFilesDiscovery(_eventBus, _fileProvider, _scanProvider, oneDriveUserExplorer,
                oneDriveGroupExplorer,
                oneDriveSiteExplorer, _processLogService, logAggregator, oneDriveStorage, _fileIdentityServiceFactory,
                _scanCacheManager);
        }

        /// <summary>
        /// Unlike the Box single-file path, this one still builds the full explorer set, because
        /// the single-file discovery takes the user, group and site explorers. Its constructor
        /// takes the file provider first and the event bus third, an order that differs from the
        /// other two discoveries.
        /// </summary>
        public IStorageDiscovery CreateOneDriveProcessFileDiscovery(OneDriveStorage oneDriveStorage,
            OneDriveFileDiscoveryDetails oneDriveDetails)
        {
            var (oneDriveUserExplorer, oneDriveGroupExplorer, oneDriveSiteExplorer) =
                CreateOneDriveDataExplorers(oneDriveStorage);
            return new OneDriveProcessFileDiscovery(_fileProvider, _scanProvider, _eventBus, oneDriveUserExplorer,
                oneDriveGroupExplorer, oneDriveSiteExplorer, oneDriveDetails, _processLogService, oneDriveStorage,
                _fileIdentityServiceFactory, _scanCacheManager);
        }

        /// <summary>
        /// Order matters here: the file explorer is created first because each of the other three
        /// explorers is built around it, and the same instance goes to all three. The file explorer
        /// is not part of the returned tuple.
        /// </summary>
        private (IOneDriveUserExplorer, IOneDriveGroupExplorer, IOneDriveSiteExplorer) CreateOneDriveDataExplorers(
            OneDriveStorage oneDriveStorage)
        {
            var oneDriveFileExplorer = _explorerFactory.CreateOneDriveFileExplorer(oneDriveStorage);
            var oneDriveUserExplorer = _explorerFactory.CreateOneDriveUserExplorer(oneDriveStorage, oneDriveFileExplorer);
            var oneDriveGroupExplorer = _explorerFactory.CreateOneDriveGroupExplorer(oneDriveStorage, oneDriveFileExplorer);
            var oneDriveSiteExplorer = _explorerFactory.CreateOneDriveSiteExplorer(oneDriveStorage, oneDriveFileExplorer);
            return (oneDriveUserExplorer, oneDriveGroupExplorer, oneDriveSiteExplorer);
        }
    }
}
