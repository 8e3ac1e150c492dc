/*
 * Builds SMB discovery for full scans, new-files scans and single-file processing from services
 * injected once. Each create method returns a new discovery bound to the given SmbStorage. The
 * full and new-files paths also receive the SMB discovery strategy factory. The single-file path
 * receives the caller's file details instead. Nothing is kept between calls beyond the injected
 * services.
 */
using System;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service
{
    public sealed class SmbDiscoveryFactory : ISmbDiscoveryFactory
    {
        private readonly IScanProvider _scanProvider;
        private readonly IEventBusService _eventBus;
        private readonly IFileProvider _fileProvider;
        private readonly logging.client.IProcessLogService _processLogService;
        private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;
        private readonly ISmbDiscoveryStrategyFactory _discoveryStrategyFactory;
        private readonly IScanCacheManager _scanCacheManager;

        /// <summary>
        /// Every dependency is required and is checked for null here.
        /// </summary>
        public SmbDiscoveryFactory(IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider,
            IFileIdentityServiceFactory fileIdentityServiceFactory,
            logging.client.IProcessLogService processLogService,
            ISmbDiscoveryStrategyFactory discoveryStrategyFactory,
            IScanCacheManager scanCacheManager)
        {
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
            _fileIdentityServiceFactory =
                fileIdentityServiceFactory ?? throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
            _discoveryStrategyFactory =
                discoveryStrategyFactory ?? throw new ArgumentNullException(nameof(discoveryStrategyFactory));
            _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
        }

        /// <summary>
        /// Unlike the Box and OneDrive factories, this one builds no crawler, explorer or log
        /// aggregator. The strategy factory is passed through as it is.
        /// </summary>
        public IStorageDiscovery CreateSmbRegularDiscovery(SmbStorage smbStorage)
        {
            return new SmbRegularDiscovery(_eventBus, _fileProvider, _scanProvider, _processLogService, smbStorage,
                _fileIdentityServiceFactory,
                _discoveryStrategyFactory, _scanCacheManager);
        }

        /// <summary>
        /// This path takes the same arguments as the full scan and differs only in the discovery
        /// type created.
        /// </summary>
        public IStorageDiscovery CreateSmbNewFilesDiscovery(SmbStorage smbStorage)
        {
            return new SmbNewFilesDiscovery(_eventBus, _fileProvider, _scanProvider, _processLogService, smbStorage,
                _fileIdentityServiceFactory, _discoveryStrategyFactory, _scanCacheManager);
        }

        /// <summary>
        /// This path takes no strategy factory, and the file details come before the storage in the
        /// argument list.
        /// </summary>
        public IStorageDiscovery CreateSmbProcessFileDiscovery(SmbStorage smbStorage, SmbFileDiscoveryDetails smbDetails)
        {
            return new SmbProcessFileDiscovery(_eventBus, _fileProvider, _scanProvider, _processLogService, smbDetails,
                smbStorage,
                _fileIdentityServiceFactory, _scanCacheManager);
        }
    }
}
