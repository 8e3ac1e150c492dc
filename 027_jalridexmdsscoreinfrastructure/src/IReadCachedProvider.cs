/*
 * Read contract: asynchronously fetch one item of type T by string id.
 */
namespace jalridex.mdss.core.infrastructure;

public interface IReadCachedProvider<T>
{
    Task<T> GetById(string id, CancellationToken cancellationToken);
}
