/*
 * Starts statistics generation for a scan, one request per scan at a time among processes sharing
 * the cache. Handle gets a hash service from the factory and tries to claim a per-scan lock key.
 * It then either drops the request, re-publishes it after a delay, or writes a tracker hash and
 * publishes two generation events in parallel. The lock key uses ScanId alone, while the tracker
 * key also includes StatisticsIdentifier, so different identifiers of one scan still contend for
 * the same lock. After the first cancellation check, failures are logged and not rethrown.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Coordinates statistics generation for a scan using a distributed cache lock, so that only one
/// request generates the statistics at a time.
/// 
/// Flow:
/// 1. Try to acquire the lock for the scan.
///    - If the lock is held and ShouldGenerateReport=false -> the request is skipped as a duplicate
///    - If the lock is held and ShouldGenerateReport=true -> the request is re-queued with exponential backoff, up to a maximum retry count
/// 2. Store the event data in the cache.
/// 3. Send the GenerateScanStatistics and GenerateWorkflowRemediationsStatistics events; on failure the tracker and lock are removed.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal sealed partial class TriggerStatisticsOrchestrationEventHandler : IEventHandler<TriggerStatisticsOrchestrationEvent>
{
    private readonly ILogger<TriggerStatisticsOrchestrationEventHandler> _logger;
    private readonly IEventBusService _eventBusService;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    /// <summary>
    /// The lock and every tracker field share this absolute TTL, so an abandoned lock expires after
    /// one hour and the tracker expires with it.
    /// </summary>
    private static readonly TimeSpan CacheExpiration = TimeSpan.FromHours(1);
    private const string CacheKeyPrefix = "StatisticsTracker";
    /// <summary>
    /// If the first event carries RetryCount 0, events with counts 0 through 9 are re-published and
    /// one arriving with 10 is dropped. That allows at most ten re-queues and 1+2+...+512 = 1023
    /// seconds of total delay.
    /// </summary>
    private const int MaxRetryCount = 10;

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Max retry count reached for statistics generation for scan {ScanId}, giving up")]
    partial void LogMaxRetryCountReached(string scanId);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Statistics generation in progress for scan {ScanId}, re-queueing request with ShouldGenerateReport=true after {Delay}s (retry {RetryCount}/{MaxRetries})")]
    partial void LogRequeueingWithRetry(string scanId, double delay, int retryCount, int maxRetries);

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Statistics generation already in progress for scan {ScanId}, skipping duplicate request")]
    partial void LogDuplicateRequestSkipped(string scanId);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Generating statistics for scan {ScanId}. Sending GenerateScanStatistics and GenerateWorkflowRemediationsStatistics events")]
    partial void LogGeneratingStatistics(string scanId);

    [LoggerMessage(
        Level = LogLevel.Information,
        Message = "Successfully sent GenerateScanStatistics and GenerateWorkflowRemediationsStatistics events for scan {ScanId}")]
    partial void LogStatisticsEventsSent(string scanId);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Error sending statistics events for scan {ScanId}")]
    partial void LogStatisticsEventsError(Exception ex, string scanId);

    [LoggerMessage(
        Level = LogLevel.Error,
        Message = "Failed to process TriggerStatisticsOrchestrationEvent for scan {ScanId}")]
    partial void LogProcessingTriggerEventFailed(Exception ex, string scanId);

    [LoggerMessage(
        Level = LogLevel.Warning,
        Message = "Error cleaning up tracker and lock for scan {ScanId}")]
    partial void LogCleanupError(Exception ex, string scanId);

    public TriggerStatisticsOrchestrationEventHandler(
        IEventBusService eventBusService,
        ILogger<TriggerStatisticsOrchestrationEventHandler> logger,
        ICacheServiceFactory cacheServiceFactory)
    {
        _logger = logger;
        // The bus and the cache factory are null-checked at construction; the logger is stored as
        // given.
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _cacheServiceFactory = cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory));
    }

    /// <summary>
    /// For example, scan "abc" gives "StatisticsTracker-abc:lock", so every StatisticsIdentifier of
    /// one scan shares this single lock.
    /// </summary>
    private static string GetLockKey(string scanId) => $"{CacheKeyPrefix}-{scanId}:lock";

    /// <summary>
    /// Removes the tracker hash and the lock together so a later or re-queued request can acquire
    /// the lock. Any exception, including cancellation through the shared token, is logged and
    /// swallowed, so it does not replace the send error that led here.
    /// </summary>
    private async Task CleanupTrackerAndLock(ICacheHashService cacheHashService, string cacheKey, string scanId, CancellationToken cancellationToken)
    {
        try
        {
            await Task.WhenAll(
                cacheHashService.RemoveCacheItem(cacheKey, cancellationToken),
                cacheHashService.RemoveCacheItem(GetLockKey(scanId), cancellationToken)
            );
        }
        catch (Exception ex)
        {
            LogCleanupError(ex, scanId);
        }
    }

    public async Task Handle(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken = default)
    {
        // This check sits outside the try, so cancellation before any work reaches the caller.
        // Later failures, including a cancelled backoff delay, are only logged below.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var cacheHashService = _cacheServiceFactory.CreateHashService();
            // For example, scan "abc" with identifier "s1" gives "StatisticsTracker-abc-s1". This
            // key differs from the lock key, and cleanup must remove both.
            var cacheKey = $"{CacheKeyPrefix}-{message.ScanId}-{message.StatisticsIdentifier}";

            // Try to acquire atomic lock using SetIfNotExists
            // Lock TTL at CacheExpiration (1hr) guards against a pod dying mid-generation
            var lockAcquired = await TryAcquireLock(cacheHashService, message.ScanId, cancellationToken);
            // False means the lock key already exists, so nothing is written to the tracker and no
            // events are sent.
            if (!lockAcquired)
            {
                await HandleLockNotAcquired(message, cancellationToken);
                return;
            }

            // Cleanup deferred to send failure handler so retries can succeed if publish fails
            await StoreEventStatisticsInCache(message, cacheHashService, cacheKey, cancellationToken);

            // Generate statistics
            LogGeneratingStatistics(message.ScanId);
            await SendStatisticsEvents(message, cacheHashService, cacheKey, cancellationToken);
        }
        catch (Exception ex)
        {
            LogProcessingTriggerEventFailed(ex, message.ScanId);
        }
    }

    private static async Task<bool> TryAcquireLock(ICacheHashService cacheHashService, string scanId, CancellationToken cancellationToken)
    {
        // The returned bool is treated as lock ownership. The stored true is only a marker, and
        // the absolute expiry bounds how long the lock can outlive its holder.
        return await cacheHashService.Set(
            GetLockKey(scanId),
            true,
            new CacheOptions
            {
                ExpirationType = ExpirationType.Absolute,
                ExpirationTimeSpan = CacheExpiration,
                SetIfNotExists = true
            },
            cancellationToken);
    }

    private async Task HandleLockNotAcquired(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken)
    {
        // Requests that do not need a report are dropped without any re-queue.
        if (!message.ShouldGenerateReport)
        {
            LogDuplicateRequestSkipped(message.ScanId);
            return;
        }

        // This is checked before any delay, so an event arriving with RetryCount 10 is dropped at
        // once and not re-published.
        if (message.RetryCount >= MaxRetryCount)
        {
            LogMaxRetryCountReached(message.ScanId);
            return;
        }

        await RetryWithBackoff(message, cancellationToken);
    }

    private async Task RetryWithBackoff(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken)
    {
        // The delay doubles with each retry. RetryCount 3 waits 2^3 = 8 seconds and is logged as
        // retry 4/10; RetryCount 9, the last one re-queued, waits 512 seconds.
        var delay = TimeSpan.FromSeconds(Math.Pow(2, message.RetryCount)); // 1s, 2s, 4s, 8s, ...
        LogRequeueingWithRetry(message.ScanId, delay.TotalSeconds, message.RetryCount + 1, MaxRetryCount);

        // The wait happens inside this handler, so the call stays open for the whole delay.
        // Cancellation during the wait throws, and Handle catches and logs it.
        await Task.Delay(delay, cancellationToken);

        // The copy carries every field forward except RetryCount, which grows by one so the
        // MaxRetryCount check eventually ends the chain. The new event passes through Handle again
        // and retries the lock.
        await _eventBusService.PublishTriggerStatisticsOrchestrationEvent(new TriggerStatisticsOrchestrationEvent
        {
            ScanId = message.ScanId,
            ScanType = message.ScanType,
            ShouldGenerateReport = message.ShouldGenerateReport,
            ShouldRefreshStats = message.ShouldRefreshStats,
            RetryCount = message.RetryCount + 1,
            StatisticsIdentifier = message.StatisticsIdentifier,
            TenantId = message.TenantId
        }, cancellationToken);
    }

    private async Task SendStatisticsEvents(TriggerStatisticsOrchestrationEvent message, ICacheHashService cacheHashService, string cacheKey, CancellationToken cancellationToken)
    {
        var scanStatisticsEvent = new GenerateScanStatisticsEvent
        {
            ScanId = message.ScanId,
            IsOrchestrated = true,
            ShouldRefreshDailyStats = message.ShouldRefreshStats,
            StatisticsIdentifier = message.StatisticsIdentifier,
            TenantId = message.TenantId
        };

        // Both events carry IsOrchestrated = true; only the scan statistics event also carries the
        // refresh flag.
        var workflowRemediationsEvent = new GenerateWorkflowSnapShotsRemediationsStatisticsEvent
        {
            ScanId = message.ScanId,
            IsOrchestrated = true,
            StatisticsIdentifier = message.StatisticsIdentifier,
            TenantId = message.TenantId
        };

        try
        {
            // Send both events in parallel to maintain statistics orchestration
            await Task.WhenAll(
                _eventBusService.PublishGenerateScanStatisticsEvent(scanStatisticsEvent, cancellationToken),
                _eventBusService.PublishGenerateWorkflowSnapShotsRemediationsStatisticsEvent(workflowRemediationsEvent, cancellationToken)
            );

            LogStatisticsEventsSent(message.ScanId);
        }
        catch (Exception ex)
        {
            // Only publish failures reach here. The exception is logged and not rethrown, so
            // Handle does not log it a second time.
            LogStatisticsEventsError(ex, message.ScanId);
            // Cleanup tracker and lock on failure to allow retries from other pods
            await CleanupTrackerAndLock(cacheHashService, cacheKey, message.ScanId, cancellationToken);
        }
    }

    private static async Task StoreEventStatisticsInCache(TriggerStatisticsOrchestrationEvent message, ICacheHashService cacheHashService, string cacheKey, CancellationToken cancellationToken)
    {
        // Writes the five tracker fields in parallel, each with its own one-hour absolute expiry.
        // The first three field names come from nameof, so renaming those event properties changes
        // the stored field names.
        await Task.WhenAll(
            cacheHashService.HashSet(cacheKey, nameof(message.ScanId), message.ScanId, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = CacheExpiration }, cancellationToken),
            cacheHashService.HashSet(cacheKey, nameof(message.ScanType), message.ScanType, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = CacheExpiration }, cancellationToken),
            cacheHashService.HashSet(cacheKey, nameof(message.ShouldGenerateReport), message.ShouldGenerateReport, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = CacheExpiration }, cancellationToken),
            // Event flags are initialized to false because they are only set to true by their respective handlers after they process the orchestrated request.
            cacheHashService.HashSet(cacheKey, "ScanStatisticsReceived", false, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = CacheExpiration }, cancellationToken),
            cacheHashService.HashSet(cacheKey, "WorkflowRemediationsReceived", false, new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = CacheExpiration }, cancellationToken)

        );
    }
}
