using Serilog;

namespace jalridex.mdss.caching;

/// <summary>
/// Only one holder at a time per key: acquisition is set-if-absent, and a 30-second expiry frees
/// the key if the holder dies.
/// </summary>
public sealed class RedisDistributedLock
{
   private static readonly TimeSpan HeartbeatTtl = TimeSpan.FromSeconds(30);
   /// <summary>
   /// Renewing at half the TTL leaves one missed renewal before the key can expire under running
   /// work.
   /// </summary>
   private static readonly TimeSpan RenewalInterval = TimeSpan.FromSeconds(15);

   private static readonly CacheOptions AcquireOptions = new CacheOptions
   {
      ExpirationType = ExpirationType.Absolute,
      ExpirationTimeSpan = HeartbeatTtl,
      SetIfNotExists = true
   };

   private static readonly CacheOptions RenewOptions = new CacheOptions
   {
      ExpirationType = ExpirationType.Absolute,
      ExpirationTimeSpan = HeartbeatTtl
   };

   private readonly ICacheHashService _cache;

   public RedisDistributedLock(ICacheServiceFactory cacheServiceFactory)
   {
      _cache = cacheServiceFactory.CreateHashService();
   }
   /// <summary>
   /// Returns false without running the work when the key already exists.
   /// </summary>
   public async Task<bool> RunExclusiveAsync(string lockKey, Func<CancellationToken, Task> work, CancellationToken cancellationToken)
   {
      var acquired = await _cache.Set(lockKey, true, AcquireOptions, cancellationToken);
      if (!acquired)
      {
         Log.Information("Distributed lock '{LockKey}' already held by another instance; skipping.", lockKey);
         return false;
      }

      try
      {
         await RunWithHeartbeat(lockKey, work, cancellationToken);
      }
      finally
      {
         // Uses None so the key is still removed when the caller is cancelled; the removal does
         // not check ownership.
         await _cache.RemoveCacheItem(lockKey, CancellationToken.None);
      }

      return true;
   }

   private async Task RunWithHeartbeat(string lockKey, Func<CancellationToken, Task> work, CancellationToken cancellationToken)
   {
      using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      var heartbeatTask = RenewHeartbeatAsync(lockKey, heartbeatCts.Token);
      try
      {
         await work(cancellationToken);
      }
      finally
      {
         // Stop the renewal loop before returning, or it could recreate the key after it is
         // removed.
         await heartbeatCts.CancelAsync();
         await heartbeatTask;
      }
   }

   private async Task RenewHeartbeatAsync(string lockKey, CancellationToken cancellationToken)
   {
      while (!cancellationToken.IsCancellationRequested)
      {
         try
         {
            await Task.Delay(RenewalInterval, cancellationToken);
            // Plain set with no ownership check, refreshing the TTL to 30 seconds; None so a
            // renewal in progress is not aborted partway.
            await _cache.Set(lockKey, true, RenewOptions, CancellationToken.None);
         }
         catch (OperationCanceledException)
         {
            break;
         }
      }
   }
}
