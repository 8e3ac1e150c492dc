/*
 * Returns lightweight DTOs of the storage units linked to a core pool id. Here the cancellation
 * token has no default, so callers must pass one.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.storages;
using jalridex.mdcs.models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Driver;

namespace jalridex.mdcs.api.gateway
{
    public interface ICorePoolStorageUsageRetriever
    {
        Task<IEnumerable<StorageLiteDto>> GetStorageUnitsLinkedByCorePool(string corePoolId, CancellationToken cancellationToken);
    }
}
