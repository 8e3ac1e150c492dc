/*
 * Counts statistics acknowledgements in a per-scan cache hash and publishes a ReportGeneratedEvent
 * once both expected types have arrived. Handle ignores events that have no tracker and removes
 * the tracker at once when an acknowledgement reports failure. A success sets a per-type flag and
 * increments a shared counter. When the counter reaches two, Handle reads the stored scan type and
 * report flag, removes the tracker and lock keys, and publishes only if the flag is true.
 */
using Microsoft.Extensions.Logging;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Waits for BOTH acknowledgements before publishing ReportGeneratedEvent.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logging files")]
internal sealed partial class StatisticsOrchestratorEventHandler : IEventHandler<StatisticsAcknowledgementEvent>
{
    private const string CacheKeyPrefix = "StatisticsTracker";
    private const int MaxExpectedAcknowledgements = 2; // ScanStatistics + WorkflowRemediations
    private readonly IEventBusService _eventBusService;
    private readonly ILogger<StatisticsOrchestratorEventHandler> _logger;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public StatisticsOrchestratorEventHandler(
        IEventBusService eventBusService,
        ILogger<StatisticsOrchestratorEventHandler> logger,
        ICacheServiceFactory cacheServiceFactory)
    {
        _logger = logger;
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _cacheServiceFactory = cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory));
    }

    /// <summary>
    /// The lock key uses only the scan ID, unlike the tracker key, so scan "abc" gives
    /// "StatisticsTracker-abc:lock".
    /// </summary>
    private static string GetLockKey(string scanId) => $"{CacheKeyPrefix}-{scanId}:lock";

    private async Task CleanupTrackerAndLock(ICacheHashService cacheHashService, string cacheKey, string scanId, CancellationToken cancellationToken)
    {
        try
        {
            // Both removals run concurrently, and a failure in either one is logged as a warning
            // and swallowed, so callers never see a cleanup exception.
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

    public async Task Handle(StatisticsAcknowledgementEvent eventMessage, CancellationToken cancellationToken = default)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        // Scan "abc" with identifier "7" gives "StatisticsTracker-abc-7"; this hash holds the type
        // flags, the counter, ScanType and ShouldGenerateReport.
        var cacheKey = $"{CacheKeyPrefix}-{eventMessage.ScanId}-{eventMessage.StatisticsIdentifier}";
        try
        {
            // Check if tracker exists - if not, ignore acknowledgement
            var trackerExists = await cacheHashService.CacheItemKeyExists(cacheKey, cancellationToken);
            // Without a tracker hash the event is only logged, and no cache state is written.
            if (!trackerExists)
            {
                LogAcknowledgementForUnknownScan(eventMessage.ScanId);
                return;
            }

            LogAcknowledgementReceived(eventMessage.ScanId, eventMessage.EventType, eventMessage.IsSuccess);

            // If failed, remove tracker immediately - don't wait for other acknowledgements
            if (!eventMessage.IsSuccess)
            {
                // A failure ends tracking whatever the type or counter is, so a later success for
                // the same key finds no tracker and is dropped.
                LogStatisticsGenerationFailed(eventMessage.ScanId, eventMessage.EventType, eventMessage.ErrorMessage);
                await CleanupTrackerAndLock(cacheHashService, cacheKey, eventMessage.ScanId, cancellationToken);
                return;
            }
            string? acknowledgedField = eventMessage.EventType switch
            {
                StatisticsEventType.ScanStatistics => "ScanStatisticsReceived",
                StatisticsEventType.WorkflowRemediations => "WorkflowRemediationsReceived",
                _ => null
            };

            // Unknown types return before any write, which leaves the flags and counter unchanged.
            if (acknowledgedField == null)
            {
                LogUnknownEventType(eventMessage.EventType, eventMessage.ScanId);
                return;
            }

            // Ignore a repeated acknowledgement of a type that was already counted
            var alreadyAcknowledged = await cacheHashService.HashGet<bool>(cacheKey, acknowledgedField, cancellationToken);
            // Returning on a set flag stops one type from pushing the counter to two by itself.
            // The flag write and the increment below use one-hour sliding expiry, so each accepted
            // acknowledgement renews the tracker.
            if (alreadyAcknowledged)
            {
                return;
            }

            // Mark this acknowledgement as received
            await cacheHashService.HashSet(cacheKey, acknowledgedField, true, new CacheOptions
            {
                ExpirationType = ExpirationType.Sliding,
                ExpirationTimeSpan = TimeSpan.FromHours(1)
            }, cancellationToken);

            // Check if both acknowledgements received
            var ackCount = await cacheHashService.HashIncrement(cacheKey, "AcknowledgementCount", value: 1, new CacheOptions
            {
                ExpirationType = ExpirationType.Sliding,
                ExpirationTimeSpan = TimeSpan.FromHours(1)
            }, cancellationToken);

            // If both acknowledgements received, publish report generated event
            if (ackCount == MaxExpectedAcknowledgements)
            {
                // The counter is exactly two in this branch, so the ?? 0 fallback never applies
                // here.
                LogReceivedBothStatistics(eventMessage.ScanId, ackCount ?? 0);

                // These values must be read before cleanup deletes the hash that holds them.
                var scanType = await cacheHashService.HashGet<ScanType>(cacheKey, "ScanType", cancellationToken);
                var shouldGenerateReport = await cacheHashService.HashGet<bool>(cacheKey, "ShouldGenerateReport", cancellationToken);

                // The tracker is removed before publishing, so if publishing throws, later
                // acknowledgements for this key are still dropped as unknown.
                await CleanupTrackerAndLock(cacheHashService, cacheKey, eventMessage.ScanId, cancellationToken);

                if (shouldGenerateReport)
                {
                    await _eventBusService.PublishReportGeneratedEvent(new ReportGeneratedEvent
                    {
                        ScanId = eventMessage.ScanId,
                        ScanType = scanType,
                        TenantId = eventMessage.TenantId
                    }, cancellationToken);
                }
            }
            else
            {
                // A null counter never equals two and lands here, logged as 0. For example, the
                // first accepted type makes the counter 1 and logs 1/2, and the second makes it 2
                // and takes the branch above.
                LogWaitingForRemainingStatistics(eventMessage.ScanId, ackCount ?? 0);
            }
        }
        catch (Exception ex)
        {
            LogAcknowledgementHandlingError(ex, eventMessage.ScanId);
            // Every failure, including one from publishing, is logged and followed by cleanup, and
            // nothing is rethrown.
            await CleanupTrackerAndLock(cacheHashService, cacheKey, eventMessage.ScanId, cancellationToken);
        }
    }
}
