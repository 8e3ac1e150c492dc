using System;
using jalridex.mdcs.azureblob;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Factory for creating Azure Blob Storage-based file discovery instances that process files from Azure Blob containers.
/// </summary>
public sealed class AzureBlobDiscoveryFactory : IAzureBlobDiscoveryFactory
{
    /// <summary>
    /// Unlike the AWS factory, this one has no discovery error handler and passes none to its
    /// discoveries.
    /// </summary>
    private readonly IAzureBlobRequestsFactory _azureBlobRequestsFactory;
    private readonly IScanProvider _scanProvider;
    private readonly IEventBusService _eventBus;
    private readonly IFileProvider _fileProvider;
    private readonly IProcessLogService _processLogService;
    private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;
    private readonly ILogAggregatorFactory _logAggregatorFactory;
    private readonly IScanCacheManager _scanCacheManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="AzureBlobDiscoveryFactory"/> class.
    /// </summary>
    /// <param name="eventBus">The event bus service for publishing file discovery events.</param>
    /// <param name="fileProvider">The file provider for database operations.</param>
    /// <param name="scanProvider">The scan provider for scan database operations.</param>
    /// <param name="fileIdentityServiceFactory">The factory for creating file identity services.</param>
    /// <param name="processLogService">The process log service for logging discovery status.</param>
    /// <param name="logAggregatorFactory">The factory for creating log aggregators.</param>
    /// <param name="azureBlobRequestsService">The factory for making Azure Blob requests.</param>
    /// <param name="scanCacheManager">The cache manager for scans.</param>
    /// <exception cref="ArgumentNullException">Thrown if any required parameter is null.</exception>
    public AzureBlobDiscoveryFactory(IEventBusService eventBus,
        IFileProvider fileProvider,
        IScanProvider scanProvider,
        IFileIdentityServiceFactory fileIdentityServiceFactory,
        IProcessLogService processLogService,
        ILogAggregatorFactory logAggregatorFactory,
        IAzureBlobRequestsFactory azureBlobRequestsService,
        IScanCacheManager scanCacheManager)
    {
        // A null dependency throws here, so the Create methods can use the fields without checking
        // them.
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        _logAggregatorFactory = logAggregatorFactory ?? throw new ArgumentNullException(nameof(logAggregatorFactory));
        _fileIdentityServiceFactory = fileIdentityServiceFactory ??
                                      throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
        _azureBlobRequestsFactory = azureBlobRequestsService ?? throw new ArgumentNullException(nameof(azureBlobRequestsService));
        _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
    }

    /// <inheritdoc />
    public IStorageDiscovery CreateAzureBlobRegularDiscovery(AzureBlobStorage azureBlobStorage)
    {
        // The requests factory is passed in rather than a ready client, so each discovery builds
        // its own requests.
        return new AzureBlobRegularDiscovery(_azureBlobRequestsFactory, azureBlobStorage, _eventBus, 
            _fileProvider, _scanProvider, _processLogService, _fileIdentityServiceFactory, _scanCacheManager);
    }

    /// <inheritdoc />
    public IStorageDiscovery CreateAzureBlobNewFilesDiscovery(AzureBlobStorage azureBlobStorage)
    {
        // New-files discovery gets a log aggregator named "azureBlobRtpLog".
        return new AzureBlobNewFilesDiscovery(_azureBlobRequestsFactory,
            azureBlobStorage, _eventBus, _fileProvider, 
            _scanProvider, _processLogService,
            _logAggregatorFactory.CreateLogAggregator("azureBlobRtpLog"),
            _fileIdentityServiceFactory,
            _scanCacheManager);
    }

    /// <inheritdoc />
    public IStorageDiscovery CreateAzureBlobProcessFileDiscovery(AzureBlobStorage azureBlobStorage,
        AzureBlobFileDiscoveryDetails azureBlobDetails)
    {
        // The blob details identify the single object to process.
        return new AzureBlobProcessFileDiscovery(_azureBlobRequestsFactory, azureBlobStorage,
            _eventBus, _fileProvider, _scanProvider, _processLogService, azureBlobDetails,
            _fileIdentityServiceFactory, _scanCacheManager);
    }
}
