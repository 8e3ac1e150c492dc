/*
 * Declares storage for core pools: lookup by id, of the default pool or of all pools, plus add,
 * update and delete. Unlike Add, AddMany returns a plain Task, so a caller gets no success flag
 * for a batch insert.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface ICorePoolProvider
    {
        Task<CorePool> GetById(string id, CancellationToken cancellationToken = default);
        Task<CorePool> GetDefault(CancellationToken cancellationToken = default);
        Task<IEnumerable<CorePool>> GetAll(CancellationToken cancellationToken = default);
        Task<bool> Add(CorePool corePool, CancellationToken cancellationToken = default);
        Task AddMany(IEnumerable<CorePool> corePools, CancellationToken cancellationToken = default);
        Task<bool> Update(CorePool corePool, CancellationToken cancellationToken = default);
        Task<bool> Delete(string id, CancellationToken cancellationToken = default);
    }
}
