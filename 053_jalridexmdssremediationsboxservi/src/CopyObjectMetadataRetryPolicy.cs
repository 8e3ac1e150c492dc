/*
 * Builds a Polly async retry policy that catches ObjectCopyMetadataException, waits a linearly
 * growing delay between attempts and logs each failure. The retry count and base delay are read
 * from EnvironmentVariable settings each time a policy is created. The log message carries the
 * object's template data only when the Polly context is a RemediationRetryContext holding an
 * object.
 */
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.box.service
{
    public sealed class CopyObjectMetadataRetryPolicy : IRemediationRetryPolicy<ObjectCopyMetadataException>
    {
        public AsyncRetryPolicy CreateRetryPolicy(IEnumerable<ObjectCopyMetadataException> ignoredErrorCodes = null)
        {
            var retryTime = EnvironmentVariable.PollyRemediationRetryTime;
            var retryCount = EnvironmentVariable.PollyRemediationRetryCount;

            return Policy.Handle<ObjectCopyMetadataException>()
                .WaitAndRetryAsync(retryCount,
                    (count, _, _) => GetRetryInterval(count, TimeSpan.FromSeconds(retryTime)),
                    ManageRetryException);
        }

        /// <summary>
        /// The delay grows linearly with the attempt number. With a 5 second base, attempt 1 waits
        /// 5s, attempt 2 waits 10s and attempt 3 waits 15s.
        /// </summary>
        private static TimeSpan GetRetryInterval(int count, TimeSpan fromSeconds)
        {
            return fromSeconds * count;
        }

        /// <summary>
        /// Polly calls this before each wait. It only logs and never changes whether a retry
        /// happens.
        /// </summary>
        private static Task ManageRetryException(Exception exception, TimeSpan timeSpan, int retryCount, Context context)
        {
            if (context is RemediationRetryContext { ObjectBase: { } objectMessage })
            {
                TemplateLog templateLog = objectMessage.GetLogInfo();

                // The doubled braces keep {retryCount} as a Serilog placeholder inside the
                // interpolated string. retryCount is appended after the object's data values so it
                // fills that last placeholder.
                Log.Error(exception, $"Retry for CopyMetadataObjectCommandHandler object {templateLog.Template}. Retry count: {{retryCount}}", templateLog.DataObjects.Append(retryCount).ToArray());
            }
            else
            {
                Log.Error(exception, "Retry for CopyMetadataObjectCommandHandler");
            }

            return Task.CompletedTask;
        }
    }
}
