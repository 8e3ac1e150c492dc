using Amazon.S3;
using Amazon.S3.Model;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Full scan: every listed object is recorded and published, whether or not it was seen before.
/// </summary>
internal sealed class AmazonS3RegularDiscovery : AmazonS3Discovery
{
    public AmazonS3RegularDiscovery(IAmazonS3 s3Client, AwsSdkStorage awsSdkStorage, IEventBusService eventBus,
        IFileProvider fileProvider, IScanProvider scanProvider, IProcessLogService processLogService,
        IFileIdentityServiceFactory fileIdentityServiceFactory, IDiscoveryErrorHandler discoveryErrorHandler,
        IScanCacheManager scanCacheManager)
        : base(s3Client, awsSdkStorage, eventBus, fileProvider, scanProvider, processLogService,
            fileIdentityServiceFactory, discoveryErrorHandler, scanCacheManager)
    {
    }

    protected override async Task ProcessObjects(Scan scan, IEnumerable<S3Object> s3Objects, CancellationToken cancellationToken)
    {
        foreach (var s3Object in s3Objects)
        {
            // Identity is recorded for later real-time runs; its result does not gate a full scan.
            await CreateFileIdentity(s3Object, scan.StorageId, false, cancellationToken).ConfigureAwait(false);
            await ProcessDiscoveredFile(s3Object, scan, cancellationToken).ConfigureAwait(false);
        }
    }
}
