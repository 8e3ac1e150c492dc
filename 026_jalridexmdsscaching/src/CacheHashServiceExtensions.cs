/*
 * Read-through helper: returns the cached value when the key exists; otherwise it computes the
 * value, stores it with the given options and returns it.
 */
namespace jalridex.mdss.caching;

public static class CacheHashServiceExtensions
{
   public static async Task<T> GetFromCacheOrComputeValue<T>(this ICacheHashService cacheHashService, string key, CacheOptions cacheOptions, Func<CancellationToken, Task<T>> objectSettingFunction, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();
      // The check and the read are separate calls, so concurrent callers can both miss and each
      // compute and store the value.
      if (await cacheHashService.CacheItemKeyExists(key, cancellationToken))
      {
         return await cacheHashService.Get<T>(key, cancellationToken);
      }

      var cachedObject = await objectSettingFunction(cancellationToken);
      await cacheHashService.Set(key, cachedObject, cacheOptions, cancellationToken);
      return cachedObject;
   }
}
