/*
 * Makes discovery wait before publishing whenever downstream queue depths, read from a shared
 * cache, exceed configured limits. ThrottleBeforePublish checks one of two scan-related queues and
 * then the remediation-completed queue, one after the other. Each check that finds its queue over
 * the limit sets a per-scan throttled flag in the cache and blocks in a retry pipeline that
 * re-reads the depth. Once both checks return and at least one of them throttled, the flag is
 * removed, so it marks the scan as throttled only while discovery is waiting.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdss.discovery
{
    public static class DiscoveryThrottleHelper
    {
        /// <summary>
        /// The one-day sliding expiry lets a flag that is never removed lapse on its own.
        /// </summary>
        private static readonly CacheOptions ThrottledFlagCacheOptions = new CacheOptions { ExpirationType = ExpirationType.Sliding, ExpirationTimeSpan = TimeSpan.FromDays(1) };

        public static async Task ThrottleBeforePublish(ICacheHashService cacheHashService, string scanId,
            MessagePriority priority, ScanProcessFlowMessage? scanProcessFlow, CancellationToken cancellationToken)
        {
            // Flows that skip scanning are gated by the not-scanned queue; all others, including a
            // null flow, are gated by the ready-for-scan queue.
            var isThrottled = scanProcessFlow == ScanProcessFlowMessage.WithoutScanning
                ? await CheckNotScannedQueueThrottle(cacheHashService, scanId, priority, cancellationToken)
                : await CheckScanQueueThrottle(cacheHashService, scanId, priority, cancellationToken);

            // The remediation-completed queue is checked on every call, after the first wait has
            // finished.
            var isRemediationCompletedThrottled = await CheckRemediationCompletedQueueThrottle(cacheHashService, scanId, priority, cancellationToken);

            if (isThrottled || isRemediationCompletedThrottled)
            {
                // Both checks write the same key, so a single removal clears it however many waits
                // happened. An exception from either check, such as cancellation, skips this
                // removal and leaves the flag until its sliding expiry.
                await cacheHashService.RemoveCacheItem($"ScanId-{scanId}-Throttled", cancellationToken);
                Log.Information("Throttling disabled. ScanId: {ScanId}", scanId);
            }
        }

        private static async Task<bool> CheckNotScannedQueueThrottle(ICacheHashService cacheHashService, string scanId, MessagePriority priority, CancellationToken cancellationToken)
        {
            string notScannedObjectQueueKey = ThrottleQueueCacheKeys.GetKey("object_not_scanned_queue", priority);
            return await CheckQueueThrottle(cacheHashService, scanId, notScannedObjectQueueKey, EnvironmentVariable.DiscoveryThrottlerNotScannedMaxPendingFiles, DiscoveryThrottlePolicy.DiscoveryThrottlerNotScannedMaxPendingFilesPolicy, cancellationToken);
        }

        private static async Task<bool> CheckScanQueueThrottle(ICacheHashService cacheHashService, string scanId, MessagePriority priority, CancellationToken cancellationToken)
        {
            string objectReadyForScanQueueKey = ThrottleQueueCacheKeys.GetKey("object_ready_for_scan_queue", priority);
            return await CheckQueueThrottle(cacheHashService, scanId, objectReadyForScanQueueKey, EnvironmentVariable.DiscoveryThrottlerMaxPendingFiles, DiscoveryThrottlePolicy.DiscoveryThrottlerMaxPendingFilesPolicy, cancellationToken);
        }

        private static async Task<bool> CheckRemediationCompletedQueueThrottle(ICacheHashService cacheHashService, string scanId, MessagePriority priority, CancellationToken cancellationToken)
        {
            string remediationCompletedQueueKey = ThrottleQueueCacheKeys.GetKey("remediation_completed_queue", priority);
            return await CheckQueueThrottle(cacheHashService, scanId, remediationCompletedQueueKey, EnvironmentVariable.DiscoveryThrottlerRemediationCompletedMaxPendingFiles, DiscoveryThrottlePolicy.DiscoveryThrottlerRemediationCompletedMaxPendingFilesPolicy, cancellationToken);
        }

        private static async Task<bool> CheckQueueThrottle(ICacheHashService cacheHashService, string scanId, string queueKey, int maxThreshold, Polly.ResiliencePipeline<int> policy, CancellationToken cancellationToken)
        {
            var queueDepthNullable = await cacheHashService.Get<int?>(queueKey, cancellationToken);
            // A missing cache entry counts as an empty queue, so discovery is not held back when
            // the depth is unknown.
            if (queueDepthNullable == null)
            {
                Log.Warning("ThrottleBeforePublish - Cache miss for key {Key}, defaulting queue depth to 0", queueKey);
            }
            var queueDepth = queueDepthNullable ?? 0;

            // The limit itself still passes: with the default 5000, a depth of 5000 returns false
            // and 5001 throttles.
            if (queueDepth <= maxThreshold)
                return false;

            Log.Information("Throttling enabled. ScanId: {ScanId}, QueueKey: {QueueKey}, QueueDepth: {Count}", scanId, queueKey, queueDepth);
            await cacheHashService.Set($"ScanId-{scanId}-Throttled", true, ThrottledFlagCacheOptions, cancellationToken);

            // The pipeline's result is discarded, and the method returns true whether the queue
            // fell back under the limit or the retries ran out. The threshold passed in must match
            // the one built into the policy, because the policy alone decides when waiting stops.
            await policy.ExecuteAsync(async (_) => (await cacheHashService.Get<int?>(queueKey, cancellationToken)) ?? 0, cancellationToken);
            return true;
        }
    }
}
