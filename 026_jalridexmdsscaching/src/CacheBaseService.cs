/*
 * Base for the cache services: each public operation runs one ICacheWrapper call inside a new
 * Polly retry policy from ICacheServiceRetryPolicy, and turns cancellation and failures into log
 * entries instead of exceptions. A token that is already cancelled throws to the caller before the
 * try block. Cancellation or failure during the call is logged, and the method returns false or
 * simply returns. The protected expiration helpers map CacheOptions to an expiry on a key or a
 * hash field. Logging goes through Serilog's static Log, tagged with the library name.
 */
using System.ComponentModel;
using jalridex.mdcs.common;

using Polly;
using Serilog;

namespace jalridex.mdss.caching;

internal abstract class CacheBaseService
{
   protected readonly ICacheWrapper CacheWrapper;
   protected readonly ICacheServiceRetryPolicy CacheServiceRetryPolicy;

   protected CacheBaseService(ICacheWrapper cacheWrapper, ICacheServiceRetryPolicy cacheServiceRetryPolicy)
   {
      CacheWrapper = cacheWrapper ?? throw new ArgumentNullException(nameof(cacheWrapper));
      CacheServiceRetryPolicy = cacheServiceRetryPolicy ?? throw new ArgumentNullException(nameof(cacheServiceRetryPolicy));
   }

   /// <summary>
   /// Sets a time-to-live on a whole key. Errors are logged and swallowed, so the caller cannot
   /// tell whether the expiry was applied.
   /// </summary>
   public async Task SetCacheItemExpiration(string key, TimeSpan? timeSpan, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         // A null span sends no expiry call, so an Absolute or Sliding option without a duration
         // leaves the key's expiry as it was.
         if (timeSpan.HasValue)
         {
            // A new policy is built for each call. The wrapper call ignores Polly's token, so
            // cancellation is only observed by Polly around attempts and waits.
            await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
            {
               await CacheWrapper.CacheItemKeyExpire(key, timeSpan);
            }, cancellationToken);
         }
      }
      catch (OperationCanceledException)
      {
         // Cancellation is logged at information level and not as an error.
         LogOperationCanceled(nameof(SetCacheItemExpiration));
      }
      catch (Exception e)
      {
         // Reached only after the retry policy has given up, or for exceptions the policy does not
         // handle.
         LogError(e);
      }
   }

   /// <summary>
   /// Private, and reached only through HashCacheItemProcessExpiration.
   /// </summary>
   private async Task SetHashCacheItemExpiration(string key, string name, TimeSpan? timeSpan, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         if (timeSpan.HasValue)
         {
            await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
            {
               await CacheWrapper.HashCacheItemKeyExpire(key, name, timeSpan);
            }, cancellationToken);
         }
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(SetHashCacheItemExpiration));
      }
      catch (Exception e)
      {
         LogError(e);
      }
   }

   /// <summary>
   /// Returns the wrapper's delete result. False means either that nothing was deleted or that the
   /// call failed or was cancelled.
   /// </summary>
   public async Task<bool> RemoveCacheItem(string key, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         return await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
         {
            return await CacheWrapper.CacheItemDelete(key);
         }, cancellationToken);
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(RemoveCacheItem));
      }
      catch (Exception ex)
      {
         LogError(ex);
      }

      return false;
   }

   public async Task<bool> RemoveCacheItemIfValue<T>(string key, T value, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         // False covers a key that is gone or holds another value, and a failed or cancelled call.
         return await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
         {
            // The value goes to the wrapper as text serialized by JsonParser<T>, not as the object
            // itself.
            return await CacheWrapper.CacheItemDeleteIfValue(key, JsonParser<T>.Serialize(value, null));
         }, cancellationToken);
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(RemoveCacheItemIfValue));
      }
      catch (Exception ex)
      {
         LogError(ex);
      }

      return false;
   }

   /// <summary>
   /// Unlike SetCacheItemExpiration, the span here is required, and the wrapper's result is
   /// returned.
   /// </summary>
   public async Task<bool> SetCacheItemExpirationIfValue<T>(string key, T value, TimeSpan timeSpan, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         return await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
         {
            return await CacheWrapper.CacheItemKeyExpireIfValue(key, JsonParser<T>.Serialize(value, null), timeSpan);
         }, cancellationToken);
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(SetCacheItemExpirationIfValue));
      }
      catch (Exception ex)
      {
         LogError(ex);
      }

      return false;
   }

   public async Task<bool> RemoveHashCacheItem(string key, string name, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         return await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
         {
            return await CacheWrapper.HashCacheItemDelete(key, name);
         }, cancellationToken);
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(RemoveHashCacheItem));
      }
      catch (Exception ex)
      {
         LogError(ex);
      }

      return false;
   }

   /// <summary>
   /// An error or cancellation returns false, so a failed lookup looks the same as a missing field.
   /// </summary>
   public async Task<bool> HashCacheItemKeyExists(string key, string name, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         return await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
         {
            return await CacheWrapper.HashCacheItemKeyExists(key, name);
         }, cancellationToken);
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(HashCacheItemKeyExists));
      }
      catch (Exception ex)
      {
         LogError(ex);
      }

      return false;
   }

   /// <summary>
   /// As with the hash check, false also covers a failed or cancelled call, not only an absent key.
   /// </summary>
   public async Task<bool> CacheItemKeyExists(string key, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         return await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
         {
            return await CacheWrapper.CacheItemKeyExists(key);
         }, cancellationToken);
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(CacheItemKeyExists));
      }
      catch (Exception ex)
      {
         LogError(ex);
      }

      return false;
   }

   /// <summary>
   /// Retried and guarded like the other operations. False covers both a failed flush and a
   /// cancelled one.
   /// </summary>
   public async Task<bool> FlushCache(CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      try
      {
         return await CacheServiceRetryPolicy.CreateRetryPolicy().ExecuteAsync(async _ =>
         {
            return await CacheWrapper.FlushDatabase();
         }, cancellationToken);
      }
      catch (OperationCanceledException)
      {
         LogOperationCanceled(nameof(FlushCache));
      }
      catch (Exception exception)
      {
         LogError(exception);
      }

      return false;
   }

   protected async Task CacheItemProcessExpiration(string key, CacheOptions cacheOptions, CancellationToken cancellationToken)
   {
      cancellationToken.ThrowIfCancellationRequested();
      // Absolute and Sliding take the same path and set the expiry once. Nothing here renews a
      // sliding expiry on access.
      switch (cacheOptions.ExpirationType)
      {
         case ExpirationType.None:
            break;
         case ExpirationType.Absolute:
         case ExpirationType.Sliding:
            await SetCacheItemExpiration(key, cacheOptions.ExpirationTimeSpan, cancellationToken);
            break;
         default:
            // Unknown enum values throw outside any try block, so unlike the cache calls this
            // error reaches the caller.
            throw new InvalidEnumArgumentException(nameof(cacheOptions.ExpirationType), (int)cacheOptions.ExpirationType, typeof(ExpirationType));
      }
   }

   protected async Task HashCacheItemProcessExpiration(string key, string name, CacheOptions cacheOptions, CancellationToken cancellationToken)
   {
      cancellationToken.ThrowIfCancellationRequested();

      switch (cacheOptions.ExpirationType)
      {
         case ExpirationType.None:
            break;
         case ExpirationType.Absolute:
         case ExpirationType.Sliding:
            await SetHashCacheItemExpiration(key, name, cacheOptions.ExpirationTimeSpan, cancellationToken);
            break;
         default:
            throw new InvalidEnumArgumentException(nameof(cacheOptions.ExpirationType), (int)cacheOptions.ExpirationType, typeof(ExpirationType));
      }
   }

   protected static void LogError(Exception ex)
   {
      // The same message is written for every failed operation, with the library name as a
      // structured property.
      Log.Error(ex, "({LibraryName}) An error occurred when trying to connect to the cache service", LoggerName.MDSSCaching);
   }

   protected static void LogOperationCanceled(string operationName)
   {
      Log.Information("({LibraryName}) Cache {OperationName} operation was canceled", LoggerName.MDSSCaching, operationName);
   }
}
