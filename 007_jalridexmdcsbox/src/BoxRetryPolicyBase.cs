/*
 * Builds Polly wait-and-retry policies for Box calls. Subclasses supply the default interval and
 * count, the backoff formula and how delays appear in logs. POLLY_RETRY_COUNT overrides the retry
 * count for every subclass. Each retry is logged with its attempt number, delay, operation key and
 * cause.
 */
using jalridex.mdcs.common;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace jalridex.mdcs.box
{
    internal abstract class BoxRetryPolicyBase
    {
        private const string RetryCount = "POLLY_RETRY_COUNT";

        protected abstract TimeSpan DefaultTimeSpan { get; set; }
        protected abstract int DefaultRetryCount { get; set; }

        protected abstract TimeSpan GetRetryInterval(int retryCount, TimeSpan timeSpan);

        protected abstract string GetFormattedRetryInformation(TimeSpan retryInTimeSpan);

        protected Polly.Retry.AsyncRetryPolicy WaitAndRetry(IEnumerable<HttpStatusCode> ignoredErrorCodes, TimeSpan timeSpan)
        {
            var retryCount = DefaultRetryCount;
            var environmentRetry = Environment.GetEnvironmentVariable(RetryCount);
            if (!string.IsNullOrWhiteSpace(environmentRetry))
                retryCount = int.Parse(environmentRetry);

            // A BoxException is retried unless its status is in the ignored list, a
            // TimeoutException is always retried, and any other exception fails at once without
            // retry.
            return Polly.Policy.Handle<Exception>
                (
                    (e) =>
                    {
                        return e switch
                        {
                            Box.V2.Exceptions.BoxException boxException => !ignoredErrorCodes.Contains(boxException.StatusCode),
                            TimeoutException _ => true,
                            _ => false
                        };
                    }
                )
                .WaitAndRetryAsync(
                    retryCount: retryCount,
                    sleepDurationProvider: (count, _, _) => GetRetryInterval(count, timeSpan),
                    onRetryAsync: ManageRetryException
                );
        }

        /// <summary>
        /// Runs before each wait; timeSpan is the delay about to be applied and retryCount the
        /// attempt number.
        /// </summary>
        private Task ManageRetryException(Exception exception, TimeSpan timeSpan, int retryCount, Context context)
        {
            string msg = $"Retry {retryCount}: " +
                            $"In: {GetFormattedRetryInformation(timeSpan)}, " +
                            $"at {context.OperationKey}, " +
                            $"due to: {exception.Message}";

            // Adds optional "ContextData" from the Polly context to the log when present.
            if (context.TryGetValue("ContextData", out var contextData))
                msg += $"\nContext Data: {contextData}";

            ServiceLogger.LogError(LoggerName.MDCSBoxService, msg);

            // Only logs, so a completed task is returned.
            return Task.CompletedTask;
        }
    }
}
