/*
 * Per-write settings: expiry kind, optional duration, and a set-if-absent flag.
 */
namespace jalridex.mdss.caching;

public sealed class CacheOptions
{
   public ExpirationType ExpirationType { get; init; }
   public TimeSpan? ExpirationTimeSpan { get; init; }
   public bool SetIfNotExists { get; init; }
}
