using Serilog;

namespace jalridex.mdss.caching;

/// <summary>
/// Only one holder at a time per key: acquisition is set-if-absent with a value of this holder's
/// own, and a 30-second expiry frees the key if the holder dies. Renewal and release touch the key
/// only while it still holds that value.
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
      var holder = Guid.NewGuid().ToString("N");
      var acquired = await _cache.Set(lockKey, holder, AcquireOptions, cancellationToken);
      if (!acquired)
      {
         Log.Information("Distributed lock '{LockKey}' already held by another instance; skipping.", lockKey);
         return false;
      }

      try
      {
         await RunWithHeartbeat(lockKey, holder, work, cancellationToken);
      }
      finally
      {
         // Uses None so the key is still removed when the caller is cancelled; a key that expired
         // and was taken by another holder is left to that holder.
         await _cache.RemoveCacheItemIfValue(lockKey, holder, CancellationToken.None);
      }

      return true;
   }

   private async Task RunWithHeartbeat(string lockKey, string holder, Func<CancellationToken, Task> work, CancellationToken cancellationToken)
   {
      using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
      var heartbeatTask = RenewHeartbeatAsync(lockKey, holder, heartbeatCts.Token);
      try
      {
         await work(cancellationToken);
      }
      finally
      {
         // Stop the renewal loop before returning, so no renewal is still running when the key
         // is removed.
         await heartbeatCts.CancelAsync();
         await heartbeatTask;
      }
   }

   private async Task RenewHeartbeatAsync(string lockKey, string holder, CancellationToken cancellationToken)
   {
      while (!cancellationToken.IsCancellationRequested)
      {
         try
         {
            await Task.Delay(RenewalInterval, cancellationToken);
            // Refreshes the TTL to 30 seconds only while the key still holds this holder's value,
            // so it never recreates or overwrites another holder's key; None so a renewal in
            // progress is not aborted partway.
            await _cache.SetCacheItemExpirationIfValue(lockKey, holder, HeartbeatTtl, CancellationToken.None);
         }
         catch (OperationCanceledException)
         {
            break;
         }
      }
   }
}
