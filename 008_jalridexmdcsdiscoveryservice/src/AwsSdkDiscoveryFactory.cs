using System;
using System.Threading;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Factory for creating AWS SDK-based file discovery instances that process files from S3 storage.
/// </summary>
public sealed class AwsSdkDiscoveryFactory : IAwsSdkDiscoveryFactory
{
    /// <summary>
    /// Shared dependencies; every discovery this factory creates gets the same instances.
    /// </summary>
    private readonly IAmazonClientFactory _amazonClientFactory;
    private readonly IFileIdentityServiceFactory _fileIdentityServiceFactory;
    private readonly ILogAggregatorFactory _logAggregatorFactory;
    private readonly IProcessLogService _processLogService;
    private readonly IScanProvider _scanProvider;
    private readonly IFileProvider _fileProvider;
    private readonly IEventBusService _eventBus;
    private readonly IDiscoveryErrorHandler _discoveryErrorHandler;
    private readonly IScanCacheManager _scanCacheManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="AwsSdkDiscoveryFactory"/> class.
    /// </summary>
    /// <param name="eventBus">The event bus service for publishing file discovery events.</param>
    /// <param name="fileProvider">The file provider for database operations.</param>
    /// <param name="scanProvider">The scan provider for scan database operations.</param>
    /// <param name="fileIdentityServiceFactory">The factory for creating file identity services.</param>
    /// <param name="processLogService">The process log service for logging discovery status.</param>
    /// <param name="logAggregatorFactory">The factory for creating log aggregators.</param>
    /// <param name="amazonClientFactory">The factory for creating AWS S3 clients.</param>
    /// <param name="discoveryErrorHandler">The error handler for discovery operations.</param>
    /// <param name="scanCacheManager">The cache manager for scans.</param>
    public AwsSdkDiscoveryFactory(IEventBusService eventBus,
        IFileProvider fileProvider,
        IScanProvider scanProvider,
        IFileIdentityServiceFactory fileIdentityServiceFactory,
        IProcessLogService processLogService,
        ILogAggregatorFactory logAggregatorFactory,
        IAmazonClientFactory amazonClientFactory,
        IDiscoveryErrorHandler discoveryErrorHandler,
        IScanCacheManager scanCacheManager)
    {
        // A missing dependency fails at construction rather than when a discovery is first
        // created.
        _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        _logAggregatorFactory = logAggregatorFactory ?? throw new ArgumentNullException(nameof(logAggregatorFactory));
        _fileIdentityServiceFactory = fileIdentityServiceFactory ??
                                      throw new ArgumentNullException(nameof(fileIdentityServiceFactory));
        _discoveryErrorHandler = discoveryErrorHandler ?? throw new ArgumentNullException(nameof(discoveryErrorHandler));
        _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
    }

    /// <inheritdoc />
    public IStorageDiscovery CreateAwsSdkRegularDiscovery(AwsSdkStorage awsSdkStorage,
        CancellationToken cancellationToken = default)
    {
        // Each call creates a new S3 client from the storage credentials, so the discoveries do
        // not share clients.
        return new AmazonS3RegularDiscovery(
            _amazonClientFactory.CreateAmazonS3Client(awsSdkStorage.StorageCredentials, cancellationToken),
            awsSdkStorage, _eventBus, _fileProvider, _scanProvider, _processLogService,
            _fileIdentityServiceFactory, _discoveryErrorHandler, _scanCacheManager);
    }

    /// <inheritdoc />
    public IStorageDiscovery CreateAwsSdkRtpDiscovery(AwsSdkStorage awsSdkStorage,
        CancellationToken cancellationToken = default)
    {
        // Real time discovery also gets a log aggregator named "s3RtpLog"; regular discovery gets
        // none.
        return new AmazonS3NewFilesDiscovery(
            _amazonClientFactory.CreateAmazonS3Client(awsSdkStorage.StorageCredentials, cancellationToken),
            awsSdkStorage,
            _eventBus,
            _fileProvider, _scanProvider, _processLogService,
            _logAggregatorFactory.CreateLogAggregator("s3RtpLog"),
            _fileIdentityServiceFactory, _discoveryErrorHandler, _scanCacheManager);
    }

    /// <inheritdoc />
    public IStorageDiscovery CreateAwsSdkProcessFileDiscovery(AwsSdkStorage awsSdkStorage,
        AmazonS3FileDiscoveryDetails amazonS3Details, CancellationToken cancellationToken = default)
    {
        // Single file discovery needs the S3 details of that object along with the storage client.
        var s3Client = _amazonClientFactory.CreateAmazonS3Client(awsSdkStorage.StorageCredentials, cancellationToken);
        return new AmazonS3ProcessFileDiscovery(_fileProvider, _scanProvider, s3Client, _eventBus,
            awsSdkStorage, _processLogService, amazonS3Details, _fileIdentityServiceFactory, _discoveryErrorHandler,
            _scanCacheManager);
    }
}
