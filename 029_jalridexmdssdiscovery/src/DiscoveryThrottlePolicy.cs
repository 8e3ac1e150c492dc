/*
 * Builds three Polly retry pipelines, one per downstream queue, that keep re-running a queue-depth
 * read while the returned depth exceeds that queue's configured limit. They are created once, when
 * the class is first used, so the settings taken from the environment stay fixed for the life of
 * the process.
 */
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;
using Serilog;

namespace jalridex.mdss.discovery
{
    public static class DiscoveryThrottlePolicy
    {
        public static ResiliencePipeline<int> DiscoveryThrottlerMaxPendingFilesPolicy { get; } = DiscoveryThrottlerMaxPendingFiles();

        public static ResiliencePipeline<int> DiscoveryThrottlerNotScannedMaxPendingFilesPolicy { get; } = DiscoveryThrottlerNotScannedMaxPendingFiles();

        public static ResiliencePipeline<int> DiscoveryThrottlerRemediationCompletedMaxPendingFilesPolicy { get; } = DiscoveryThrottlerRemediationCompletedMaxPendingFiles();

        private static ResiliencePipeline<int> DiscoveryThrottlerMaxPendingFiles() =>
            new ResiliencePipelineBuilder<int>()
                .AddRetry(GetRetryStrategyOptions("DiscoveryThrottlerMaxPendingFiles", EnvironmentVariable.DiscoveryThrottlerMaxPendingFiles))
                .Build();

        private static ResiliencePipeline<int> DiscoveryThrottlerNotScannedMaxPendingFiles() =>
            new ResiliencePipelineBuilder<int>()
                .AddRetry(GetRetryStrategyOptions("DiscoveryThrottlerNotScannedMaxPendingFiles", EnvironmentVariable.DiscoveryThrottlerNotScannedMaxPendingFiles))
                .Build();

        private static ResiliencePipeline<int> DiscoveryThrottlerRemediationCompletedMaxPendingFiles() =>
            new ResiliencePipelineBuilder<int>()
                .AddRetry(GetRetryStrategyOptions("DiscoveryThrottlerRemediationCompletedMaxPendingFiles", EnvironmentVariable.DiscoveryThrottlerRemediationCompletedMaxPendingFiles))
                .Build();

        /// <summary>
        /// Retries are driven by the returned value, not by exceptions: a depth above the limit
        /// triggers another attempt, and after the last retry the over-limit depth is simply
        /// returned. With the defaults the base delay is 60 seconds and grows exponentially up to
        /// the 10-minute cap, with jitter spreading the actual waits, for at most 10 retries.
        /// </summary>
        private static RetryStrategyOptions<int> GetRetryStrategyOptions(string methodName, int maxMessagesInQueue) =>
            new RetryStrategyOptions<int>
            {
                ShouldHandle = new PredicateBuilder<int>().HandleResult(messagesInQueue => messagesInQueue > maxMessagesInQueue),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                MaxRetryAttempts = EnvironmentVariable.DiscoveryThrottlerMaxRetryAttempts,
                Delay = EnvironmentVariable.DiscoveryThrottlerDelayMilliseconds,
                MaxDelay = TimeSpan.FromMinutes(EnvironmentVariable.DiscoveryThrottlerMaxDelayMinutes),
                OnRetry = args =>
                {
                    Log.Warning("{MethodName} - Retry {Attempt}, waiting {Seconds} seconds", methodName, args.AttemptNumber, args.RetryDelay.TotalSeconds);
                    // Returns an already completed ValueTask, since logging is the only thing done
                    // on each retry.
                    return default;
                }
            };
    }
}
