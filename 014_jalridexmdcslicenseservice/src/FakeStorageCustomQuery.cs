/*
 * Serves vendors without custom rules: storages pass through unfiltered, and no storage is ever
 * reported as already existing.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.service;

internal sealed class FakeStorageCustomQuery : IStorageCustomQuery
{
    public IEnumerable<Storage> GetDistinctStorages(IEnumerable<Storage> storages)
    {
        return storages;
    }

    public Task<bool> CheckStorageAlreadyExists(Storage storage, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }
}
