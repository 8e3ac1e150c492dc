/*
 * Real-time pass over an S3 bucket. It first requeues files that failed or were cancelled in
 * earlier real-time scans, then runs the base paged crawl, whose pages arrive in ProcessObjects.
 * Each object is skipped if modified before the configured start date, if its cooldown has not
 * passed, or if its identity is already recorded; the rest are stored and published, with the
 * identity deleted again on failure. Skip messages pass through the log aggregator.
 */
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.amazon;

namespace jalridex.mdcs.discovery.service;

/// <summary>
/// Real-time discovery: requeues failed and cancelled files, then takes only objects changed on or
/// after the configured start date, past the cooldown, that the identity service has not seen.
/// </summary>
internal sealed class AmazonS3NewFilesDiscovery : AmazonS3Discovery
{
    /// <summary>
    /// Decides per message text whether a skip line is written, since the same old or known objects
    /// are met again on every scan.
    /// </summary>
    private readonly ILogAggregator _logAggregator;

    public AmazonS3NewFilesDiscovery(IAmazonS3 s3Client, AwsSdkStorage awsSdkStorage, IEventBusService eventBus,
        IFileProvider fileProvider, IScanProvider scanProvider, IProcessLogService processLogService,
        ILogAggregator logAggregator, IFileIdentityServiceFactory fileIdentityServiceFactory,
        IDiscoveryErrorHandler discoveryErrorHandler, IScanCacheManager scanCacheManager)
        : base(s3Client, awsSdkStorage, eventBus, fileProvider, scanProvider, processLogService,
            fileIdentityServiceFactory, discoveryErrorHandler, scanCacheManager)
    {
        _logAggregator = logAggregator ?? throw new ArgumentNullException(nameof(logAggregator));
    }

    protected override async Task StartStorageDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        // Requeuing runs before the crawl, and a failure there stops the crawl from starting.
        await ProcessFailedAndCancelledFilesDuringRtpScan(scan, AwsSdkStorage.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);
        await base.StartStorageDiscovery(storage, scan, cancellationToken).ConfigureAwait(false);
    }

    protected override async Task ProcessObjects(Scan scan, IEnumerable<S3Object> s3Objects, CancellationToken cancellationToken)
    {
        var startDate = AwsSdkStorage.ScanConfig.NewFilesScanConfig.StartDate;
        foreach (var s3Object in s3Objects)
        {
            var lastModified = s3Object.LastModified.ToUniversalTime();
            // Both sides are UTC; an object modified one second before the start date is skipped
            // with a log line and gets no identity.
            if (lastModified < startDate)
            {
                Log($"File {s3Object.Key} (Hash: {s3Object.TrimmedETag()}, Size: {s3Object.Size}) was added before Real Time Processing started on {startDate}");
                continue;
            }

            // When the cooldown has not passed the object is skipped silently and no identity is
            // recorded, so a later scan considers it again.
            if (!DateTimeHelper.CooldownHasPassed(DateTime.UtcNow, lastModified, EnvironmentVariable.DiscoveryCooldownEnv)) continue;

            // False means this key, modified time and ETag were already recorded as real-time for
            // the storage.
            if (!await CreateFileIdentity(s3Object, scan.StorageId, true, cancellationToken).ConfigureAwait(false))
            {
                Log($"File {s3Object.Key} (Hash: {s3Object.TrimmedETag()}) already processed");
                continue;
            }

            try
            {
                await ProcessDiscoveredFile(s3Object, scan, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                // The identity is removed again, so a later real-time scan stores and publishes
                // the file instead of taking it as already processed.
                await FileIdentityServiceFactory.CreateAmazonS3FileIdentityService().DeleteFileIdentity(s3Object, scan.StorageId, true).ConfigureAwait(false);
                // The rethrow stops the rest of this page and every later page; as it is not a
                // service error, the base crawl lets it out unwrapped.
                throw;
            }
        }
    }

    private void Log(string text)
    {
        if (_logAggregator.ShouldLog(text)) ServiceLogger.Log(LoggerName.None, text);
    }
}
