/*
 * Creates list and hash cache services. Every service shares the single wrapper and retry policy
 * given to the factory, and each call returns a new instance.
 */
namespace jalridex.mdss.caching;

public sealed class CacheServiceFactory : ICacheServiceFactory
{
   private readonly ICacheWrapper _cacheWrapper;
   private readonly ICacheServiceRetryPolicy _cacheServiceRetryPolicy;

   /// <summary>
   /// Null arguments throw here, at construction, rather than when a service is first used.
   /// </summary>
   public CacheServiceFactory(ICacheWrapper cacheWrapper, ICacheServiceRetryPolicy cacheServiceRetryPolicy)
   {
      _cacheWrapper = cacheWrapper ?? throw new ArgumentNullException(nameof(cacheWrapper));
      _cacheServiceRetryPolicy = cacheServiceRetryPolicy ?? throw new ArgumentNullException(nameof(cacheServiceRetryPolicy));
   }

   public ICacheListService CreateListService()
   {
      return new CacheListService(_cacheWrapper, _cacheServiceRetryPolicy);
   }

   public ICacheHashService CreateHashService()
   {
      return new CacheHashService(_cacheWrapper, _cacheServiceRetryPolicy);
   }
}
