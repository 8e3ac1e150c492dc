/*
 * Builds new cache options on each call, with absolute expiration set to TimeSpan.MaxValue, the
 * largest span available.
 */
using jalridex.mdss.caching;

namespace jalridex.mdss.core.infrastructure;

public static class CacheOptionsHelper
{
    public static CacheOptions GetObjectContentCacheOptions()
    {
        return new CacheOptions
        {
            ExpirationType = ExpirationType.Absolute,
            ExpirationTimeSpan = TimeSpan.MaxValue
        };
    }
}
