/*
 * Cached lookup by id, with explicit removal of one entry when it is known to be stale.
 */
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.storages.service;

internal interface ICachedProvider<T>
{
    Task<T> GetById(string id, CancellationToken cancellationToken);

    Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken);
}
