/*
 * Builds a Polly retry policy that retries any exception except cancellation. The wait grows
 * linearly between attempts, and each retry writes an error log entry.
 */
using System.Collections.Generic;
using jalridex.mdcs.common;
using Polly;
using Polly.Retry;
using Serilog;

namespace jalridex.mdss.caching;

public sealed class CacheServiceRetryPolicy : ICacheServiceRetryPolicy, IPolicyCreator<Exception>
{
   public AsyncRetryPolicy CreateRetryPolicy(IEnumerable<Exception>? ignoredErrorCodes = null)
   {
      var timeout = EnvironmentVariable.PollyRetryTime;
      var retryCount = EnvironmentVariable.PollyRetryCount;

      // Cancellation is excluded, so a cancelled call stops at once instead of being retried.
      return Policy
         .Handle<Exception>(o => o is not OperationCanceledException)
         .WaitAndRetryAsync(retryCount, (int count, Exception _, Context _) => GetRetryInterval(count, TimeSpan.FromSeconds(timeout)), ManageRetryException);
   }

   private static TimeSpan GetRetryInterval(int count, TimeSpan fromSeconds)
   {
      // Linear backoff: with a base of 2 seconds, the first, second and third retries wait 2, 4
      // and 6 seconds.
      return count * fromSeconds;
   }

   private static Task ManageRetryException(Exception exception, TimeSpan timeSpan, int retryCount, Context context)
   {
      Log.Error(exception, "({LibraryName}) Retry Count: {RetryCount}:  An error occurred when trying to connect to the cache service", LoggerName.MDSSCaching, retryCount);
      return Task.CompletedTask;
   }
}
