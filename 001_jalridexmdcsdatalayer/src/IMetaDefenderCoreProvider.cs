/*
 * Declares storage for MetaDefender Core entries, which can be listed or deleted per core pool id.
 * It also offers lookup by id or of all entries, a total count, single and batch inserts, update
 * and single delete. InsertMany returns no success flag, and DeleteAllByCorePoolId reports a
 * DbDeleteResult.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IMetaDefenderCoreProvider
    {
        Task<MetaDefenderCore> GetById(string id, CancellationToken cancellationToken = default);
        Task<IEnumerable<MetaDefenderCore>> GetAll(CancellationToken cancellationToken = default);
        Task<IEnumerable<MetaDefenderCore>> GetAllByCorePoolId(string corePoolId, CancellationToken cancellationToken = default);
        Task<long> CountAll(CancellationToken cancellationToken = default);
        Task<bool> Add(MetaDefenderCore metaDefenderCore, CancellationToken cancellationToken = default);
        Task<bool> Update(MetaDefenderCore metaDefenderCore, CancellationToken cancellationToken = default);
        Task InsertMany(IEnumerable<MetaDefenderCore> metaDefenderCoreList, CancellationToken cancellationToken = default);
        Task<bool> Delete(string id, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteAllByCorePoolId(string corePoolId, CancellationToken cancellationToken = default);
    }
}
