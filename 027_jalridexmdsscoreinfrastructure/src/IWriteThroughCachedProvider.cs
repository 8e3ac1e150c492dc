/*
 * Adds writes to the cached-provider contract: store or update an item by id, flush it, or do
 * both; each call returns a success flag.
 */
namespace jalridex.mdss.core.infrastructure;

public interface IWriteThroughCachedProvider<T> : ICachedProvider<T>
{
    Task<bool> WriteToCache(string id,T item, CancellationToken cancellationToken);

    Task<bool> WriteToCache(string id, Action<T> updateDefinition, CancellationToken cancellationToken);

    Task<bool> FlushToDatabaseAsync(string id, CancellationToken cancellationToken);

    Task<bool> WriteToCacheAndFlushAsync(string id, Action<T> updateDefinition, CancellationToken cancellationToken);
}
