using jalridex.mdss.caching;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Holds simple content like string or numbers cached into configuration cache storage. 
/// </summary>
/// <typeparam name="T">The type parameter.</typeparam>
public sealed class CacheContent<T>
{
	/// <summary>
	/// Gets the key.
	/// </summary>
	public required string Key { get; init; }

	/// <summary>
	/// Gets the content.
	/// </summary>
	public required T Content { get; init; }
	
	/// <summary>
	/// Gets the cache options.
	/// </summary>
	public CacheOptions Options { get; } = CacheOptionsHelper.GetObjectContentCacheOptions();
}
