/*
 * Suppresses duplicate log output by remembering, in a cache hash, the last value logged for each
 * key and field name. A repeated value returns false. A new or changed value is stored with a
 * ten-minute expiry and returns true.
 */
namespace jalridex.mdss.caching;

public sealed class CommonLogAggregator : ICommonLogAggregator
{
   private readonly ICacheHashService _cacheHashService;
   private readonly TimeSpan _timeSpanExpiration = TimeSpan.FromMinutes(10);

   public CommonLogAggregator(ICacheServiceFactory cacheServiceFactory)
   {
      _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory))).CreateHashService();
   }

   public async Task<bool> ShouldLog(string key, string name, string value, CancellationToken cancellationToken = default)
   {
      cancellationToken.ThrowIfCancellationRequested();

      // A null value is never logged or stored.
      if (value is null)
      {
         return false;
      }

      // The prefix keeps these entries apart from other keys in the same cache.
      key = "MDSS-Cache-Common-Log-Aggregator." + key;

      var cacheValue = await _cacheHashService.GetHashCacheItemSlideExpiration<string>(key, name, _timeSpanExpiration, cancellationToken);
      // An empty or whitespace cached value counts as absent, so the new value is written and true
      // is returned.
      if (string.IsNullOrWhiteSpace(cacheValue))
      {
         await _cacheHashService.HashSet(key, name, value, GetCacheOptions(), cancellationToken);
         return true;
      }

      if (Equals(cacheValue, value))
      {
         return false; //current value was already logged
      }

      await _cacheHashService.HashSet(key, name, value, GetCacheOptions(), cancellationToken);
      return true;
   }

   private CacheOptions GetCacheOptions()
   {
      return new CacheOptions { ExpirationType = ExpirationType.Absolute, ExpirationTimeSpan = _timeSpanExpiration };
   }
}
