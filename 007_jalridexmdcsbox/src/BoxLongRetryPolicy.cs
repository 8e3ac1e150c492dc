/*
 * Long exponential retry policy with a base interval in minutes, two by default.
 * POLLY_LONG_RETRY_BOX replaces that base with a whole number of minutes. The retry count and
 * retry conditions come from BoxRetryPolicyBase.
 */
using jalridex.mdcs.common;
using Polly;
using System;
using System.Collections.Generic;
using System.Net;

namespace jalridex.mdcs.box
{
    internal sealed class BoxLongRetryPolicy : BoxRetryPolicyBase, IBoxLongRetryPolicy
    {
        private const string LongRetry = "POLLY_LONG_RETRY_BOX";

        protected override TimeSpan DefaultTimeSpan { get; set; } = TimeSpan.FromMinutes(2);
        protected override int DefaultRetryCount { get; set; } = 3;

        protected override TimeSpan GetRetryInterval(int retryCount, TimeSpan timeSpan)
        {
            // Doubles the base for each attempt: with 2 minutes, attempts 1, 2 and 3 wait 4, 8 and
            // 16 minutes.
            return TimeSpan.FromMinutes(Math.Pow(2, retryCount) * timeSpan.TotalMinutes);
        }

        protected override string GetFormattedRetryInformation(TimeSpan retryInTimeSpan)
        {
            return $"{retryInTimeSpan.TotalMinutes} minutes";
        }

        #region IPolicyCreator
        
        public Polly.Retry.AsyncRetryPolicy CreateRetryPolicy(IEnumerable<HttpStatusCode> ignoredErrorCodes)
        {
            var retryTimeSpan = DefaultTimeSpan;
            var environmentRetry = Environment.GetEnvironmentVariable(LongRetry);
            if (!string.IsNullOrWhiteSpace(environmentRetry))
                retryTimeSpan = TimeSpan.FromMinutes(int.Parse(environmentRetry));

            return WaitAndRetry(ignoredErrorCodes, retryTimeSpan);
        }

        #endregion
    }
}
