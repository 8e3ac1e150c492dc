/*
 * Short exponential retry policy with a base interval in seconds, one by default.
 * POLLY_SHORT_RETRY_BOX replaces that base with a whole number of seconds. The retry count and
 * retry conditions come from BoxRetryPolicyBase.
 */
using jalridex.mdcs.common;
using Polly;
using System;
using System.Collections.Generic;
using System.Net;

namespace jalridex.mdcs.box
{
    internal sealed class BoxShortRetryPolicy : BoxRetryPolicyBase, IBoxShortRetryPolicy
    {
        private const string ShortRetry = "POLLY_SHORT_RETRY_BOX";

        protected override TimeSpan DefaultTimeSpan { get; set; } = TimeSpan.FromSeconds(1);
        protected override int DefaultRetryCount { get; set; } = 3;

        protected override TimeSpan GetRetryInterval(int retryCount, TimeSpan timeSpan)
        {
            // Doubles the base for each attempt: with 1 second, attempts 1, 2 and 3 wait 2, 4 and
            // 8 seconds.
            return TimeSpan.FromSeconds(Math.Pow(2, retryCount) * timeSpan.TotalSeconds);
        }

        protected override string GetFormattedRetryInformation(TimeSpan retryInTimeSpan)
        {
            return $"{retryInTimeSpan.TotalSeconds} seconds";
        }

        #region IPolicyCreator

        public Polly.Retry.AsyncRetryPolicy CreateRetryPolicy(IEnumerable<HttpStatusCode> ignoredErrorCodes)
        {
            var retryTimeSpan = DefaultTimeSpan;
            var environmentRetry = Environment.GetEnvironmentVariable(ShortRetry);
            if (!string.IsNullOrWhiteSpace(environmentRetry))
                retryTimeSpan = TimeSpan.FromSeconds(int.Parse(environmentRetry));

            return WaitAndRetry(ignoredErrorCodes, retryTimeSpan);
        }

        #endregion
    }
}
