/*
 * Lists the objects of one S3 bucket for a scan and turns each kept object into a stored, logged
 * and published File record. StartStorageDiscovery pages through ListObjectsV2 with continuation
 * tokens, filters each page and hands it to the subclass's ProcessObjects, and StartFileDiscovery
 * runs that same crawl. A webhook event instead finds its single object by exact key, records its
 * identity, then processes it. Identities come from the S3 identity service of
 * FileIdentityServiceFactory, and a processing failure deletes the identity just created before
 * rethrowing. In the webhook path any failure other than cancellation is handed to the discovery
 * error handler rather than thrown.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Base for the three Amazon S3 discovery modes: lists the storage's bucket under its folder
/// location page by page and hands each page to the subclass; webhook objects are looked up by key
/// and retried through the error handler when that fails.
/// </summary>
internal abstract class AmazonS3Discovery : StorageDiscovery
{
    /// <summary>
    /// Takes failed webhook events for a later retry; only StartWebHookObjectDiscovery uses it.
    /// </summary>
    private readonly IDiscoveryErrorHandler _discoveryErrorHandler;
    protected readonly IAmazonS3 S3Client;
    /// <summary>
    /// Supplies the bucket name, folder location, credentials and scan config read throughout this
    /// class and its subclasses.
    /// </summary>
    protected readonly AwsSdkStorage AwsSdkStorage;

    protected AmazonS3Discovery(IAmazonS3 s3Client, AwsSdkStorage awsSdkStorage, IEventBusService eventBus,
        IFileProvider fileProvider, IScanProvider scanProvider, IProcessLogService processLogService,
        IFileIdentityServiceFactory fileIdentityServiceFactory, IDiscoveryErrorHandler discoveryErrorHandler,
        IScanCacheManager scanCacheManager)
        : base(eventBus, fileProvider, scanProvider, processLogService, fileIdentityServiceFactory, scanCacheManager)
    {
        S3Client = s3Client ?? throw new ArgumentNullException(nameof(s3Client));
        AwsSdkStorage = awsSdkStorage ?? throw new ArgumentNullException(nameof(awsSdkStorage));
        _discoveryErrorHandler = discoveryErrorHandler ?? throw new ArgumentNullException(nameof(discoveryErrorHandler));
    }

    protected abstract Task ProcessObjects(Scan scan, IEnumerable<S3Object> s3Objects, CancellationToken cancellationToken);

    protected override async Task StartStorageDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        // A blank or whitespace FolderLocation becomes a null Prefix, so the whole bucket is
        // listed; otherwise only keys starting with it come back, e.g. "docs/" returns
        // "docs/a.pdf" but not "other/b.pdf".
        var request = new ListObjectsV2Request
        {
            BucketName = AwsSdkStorage.Source.BucketName,
            Prefix = string.IsNullOrWhiteSpace(AwsSdkStorage.Source.FolderLocation) ? null : AwsSdkStorage.Source.FolderLocation
        };
        try
        {
            ListObjectsV2Response response;
            // Each page is fully processed before the next is requested; the token is copied into
            // the same request object, and a null IsTruncated ends the loop like false.
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                response = await S3Client.ListObjectsV2Async(request, cancellationToken).ConfigureAwait(false);
                // A page with no object list is passed on as empty, so ProcessObjects still runs
                // and simply does nothing.
                await ProcessObjects(scan, FilterObjects(response.S3Objects ?? new List<S3Object>()), cancellationToken).ConfigureAwait(false);
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated == true);
        }
        catch (AmazonServiceException exception)
        {
            // Only service errors from the SDK are wrapped here; failures thrown by ProcessObjects
            // and cancellation leave this method unchanged.
            throw new StorageDiscoveryException($"Listing objects in bucket {request.BucketName} failed: {exception.Message}", exception);
        }
    }

    protected override async Task StartFileDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        // For S3, discovering files means the same full paged crawl as storage discovery.
        await StartStorageDiscovery(storage, scan, cancellationToken).ConfigureAwait(false);
    }

    protected override async Task StartWebHookObjectDiscovery(Storage storage, Scan scan, WebHookMetadata metadata, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // The object path is used as the prefix, so keys that merely start with it, such as
            // "a.txt.bak" for "a.txt", can also come back; the next line keeps only the exact key.
            var response = await S3Client.ListObjectsV2Async(new ListObjectsV2Request
            {
                BucketName = AwsSdkStorage.Source.BucketName, Prefix = metadata.ObjectPath
            }, cancellationToken).ConfigureAwait(false);
            var s3Object = response.S3Objects?.FirstOrDefault(o => o.Key == metadata.ObjectPath)
                           ?? throw new StorageDiscoveryException($"Object {metadata.ObjectPath} not found in bucket {AwsSdkStorage.Source.BucketName}");

            // The identity is recorded as real-time; false means the same key, modified time and
            // ETag were already recorded for this storage, so nothing is stored or published.
            if (!await CreateFileIdentity(s3Object, scan.StorageId, true, cancellationToken).ConfigureAwait(false))
            {
                ServiceLogger.Log(LoggerName.Discovery, $"File {s3Object.Key} (Hash: {s3Object.TrimmedETag()}) already processed");
                return;
            }

            try
            {
                await ProcessDiscoveredFile(s3Object, scan, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // The identity is removed again, so the retried event stores and publishes the
                // object instead of taking it as already processed.
                await FileIdentityServiceFactory.CreateAmazonS3FileIdentityService().DeleteFileIdentity(s3Object, scan.StorageId, true).ConfigureAwait(false);
                // The rethrown failure reaches the outer catch and so goes to the retry handler.
                throw;
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Everything but cancellation ends here, including a missing object and processing
            // failures; the event is passed on with its scan, storage and exception and is not
            // rethrown.
            await _discoveryErrorHandler.Retry(new RetryDiscoveryObjectData
            {
                Scan = scan, Storage = storage, WebHookMetadata = metadata, Exception = exception
            }, cancellationToken).ConfigureAwait(false);
        }
    }

    protected override async Task PublishFileDiscoveredEvent(FileBase fileBase, string corePoolId, CancellationToken cancellationToken = default)
    {
        // The event carries the bucket, key and storage credentials so its consumer can fetch the
        // object; a new discovery always starts at retry count 0.
        await EventBus.PublishFileDiscoveredEvent(new FileDiscoveredEvent
        {
            FileId = fileBase.Id,
            FileDownloadInformation = new AmazonS3FileDownloadInformation
            {
                KeyName = fileBase.Path,
                BucketName = AwsSdkStorage.Source.BucketName,
                AmazonS3Credentials = AwsSdkStorage.StorageCredentials
            },
            RetryCount = 0,
            CorePoolId = corePoolId
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Stored first, then logged, then published, so the event's consumer finds the record.
    /// </summary>
    protected async Task ProcessDiscoveredFile(S3Object s3Object, Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A fresh file id is taken for each call, so processing the same object twice yields two
        // File records.
        var file = CreateFileEntry(s3Object, GetFileId(), scan);
        await AddFileToDatabase(file, cancellationToken).ConfigureAwait(false);
        await ProcessLogService.LogFileDiscoveredEvent(file, scan, AwsSdkStorage, cancellationToken).ConfigureAwait(false);
        LogFileDiscovered(file);
        await PublishFileDiscoveredEvent(file, AwsSdkStorage.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The real-time flag is passed to the identity service with the lookup, so identities recorded
    /// by full scans and by real-time runs are kept apart.
    /// </summary>
    protected async Task<bool> CreateFileIdentity(S3Object s3Object, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return await FileIdentityServiceFactory.CreateAmazonS3FileIdentityService()
            .CreateFileIdentity(s3Object, storageId, isFromRealTime, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Folder placeholders (keys ending in "/") are never files; empty objects are dropped only when
    /// DISCOVERY_SERVICE_IGNORE_EMPTY_OBJECTS is set.
    /// </summary>
    private static IEnumerable<S3Object> FilterObjects(IEnumerable<S3Object> s3Objects)
    {
        var files = s3Objects.Where(o => !o.Key.EndsWith('/'));
        return EnvironmentVariable.ShouldIgnoreEmptyObjects ? files.Where(o => o.Size > 0) : files;
    }

    private static File CreateFileEntry(S3Object s3Object, string fileId, Scan scan)
    {
        // The name is the key's last segment and ParentFolderPath its directory part, e.g. key
        // "docs/x/a.pdf" gives Name "a.pdf"; Created and LastModified both take the object's
        // LastModified in UTC, and Hash is the trimmed ETag the identity service also uses.
        return new File
        {
            Id = fileId,
            ScanId = scan.Id,
            FileOwner = FileOwner.AmazonFileOwner(),
            Progress = new jalridex.mdcs.models.Progress(),
            Name = Path.GetFileName(s3Object.Key),
            Path = s3Object.Key,
            Hash = s3Object.TrimmedETag(),
            Size = s3Object.Size,
            ProcessingState = ProcessingState.InProgress,
            Created = s3Object.LastModified.ToUniversalTime(),
            LastModified = s3Object.LastModified.ToUniversalTime(),
            DiscoveryStarted = DateTime.UtcNow,
            FileProcessingDetails = FileProcessingDetails.Default,
            FileSource = new AmazonS3FileSource { ParentFolderPath = Path.GetDirectoryName(s3Object.Key) }
        };
    }
}
