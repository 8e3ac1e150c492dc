/*
 * Rescans a single S3 object named in the request instead of listing a bucket. StartFileDiscovery
 * records an identity for that object and sends it through ProcessDiscoveredFile. GetFileId and
 * AddFileToDatabase both use the stored DbFileId, so the resulting File record overwrites the
 * existing row rather than adding a new one.
 */
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Rescans one known object, reusing its database id so the stored record is replaced.
/// </summary>
internal sealed class AmazonS3ProcessFileDiscovery : AmazonS3Discovery
{
    private readonly AmazonS3FileDiscoveryDetails _amazonS3Details;

    public AmazonS3ProcessFileDiscovery(IFileProvider fileProvider, IScanProvider scanProvider, IAmazonS3 s3Client,
        IEventBusService eventBus, AwsSdkStorage awsSdkStorage, IProcessLogService processLogService,
        AmazonS3FileDiscoveryDetails amazonS3Details, IFileIdentityServiceFactory fileIdentityServiceFactory,
        IDiscoveryErrorHandler discoveryErrorHandler, IScanCacheManager scanCacheManager)
        : base(s3Client, awsSdkStorage, eventBus, fileProvider, scanProvider, processLogService,
            fileIdentityServiceFactory, discoveryErrorHandler, scanCacheManager)
    {
        _amazonS3Details = amazonS3Details ?? throw new ArgumentNullException(nameof(amazonS3Details));
    }

    /// <summary>
    /// Gives the base class the stored database id of the file being rescanned.
    /// </summary>
    protected override string GetFileId() => _amazonS3Details.DbFileId;

    protected override async Task StartFileDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A requested rescan always goes ahead, whatever the identity service answers.
        await CreateFileIdentity(_amazonS3Details.AmazonFile, scan.StorageId, false, cancellationToken).ConfigureAwait(false);
        await ProcessDiscoveredFile(_amazonS3Details.AmazonFile, scan, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Throws because this class works on one given object, so any path that would list a bucket
    /// and call this fails instead of scanning it.
    /// </summary>
    protected override Task ProcessObjects(Scan scan, IEnumerable<S3Object> s3Objects, CancellationToken cancellationToken)
        => throw new NotSupportedException("A single-file discovery lists no bucket");

    protected override async Task AddFileToDatabase(File file, CancellationToken cancellationToken)
    {
        // Replace is keyed by DbFileId, so a rescan updates the existing record instead of
        // inserting a second one for the same object.
        await FileProvider.Replace(_amazonS3Details.DbFileId, file, cancellationToken).ConfigureAwait(false);
    }
}
