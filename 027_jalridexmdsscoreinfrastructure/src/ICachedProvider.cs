namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Extends the read contract, so any provider implementing this also serves GetById.
/// </summary>
public interface ICachedProvider<T> : IReadCachedProvider<T>
{
    /// <summary>
    /// Invalidate the cached item from redis. if exists
    /// </summary>
    Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken);
}
