/*
 * Builds the cache server address, preferring a full URI setting over a separate host and port.
 */
namespace jalridex.mdss.caching;

public static class CacheServerSettings
{
    public static string GetCacheConnectionString()
    {
        if (!string.IsNullOrWhiteSpace(EnvironmentVariable.CacheUri))
        {
            return EnvironmentVariable.CacheUri;
        }

        // With nothing set this gives "localhost:6379"; with only the port set to 7000 it gives
        // "localhost:7000".
        var cacheUrlName = string.IsNullOrWhiteSpace(EnvironmentVariable.CacheUrl)
            ? "localhost"
            : EnvironmentVariable.CacheUrl;

        var cachePortName = string.IsNullOrWhiteSpace(EnvironmentVariable.CachePort)
            ? "6379"
            : EnvironmentVariable.CachePort;


        return $"{cacheUrlName}:{cachePortName}";
    }
}
