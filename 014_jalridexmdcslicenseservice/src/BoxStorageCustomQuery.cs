/*
 * Answers storage queries for Box storages by comparing them with BoxStorageEqualityComparer under
 * its ByAll strategy. It uses the comparer both to drop duplicates from a list and to test one
 * storage against those already stored for its vendor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.service;

internal sealed class BoxStorageCustomQuery : IStorageCustomQuery
{
    private readonly IStorageProvider _storageProvider;

    public BoxStorageCustomQuery(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
    }

    public IEnumerable<Storage> GetDistinctStorages(IEnumerable<Storage> storages)
    {
        // Every element must be a BoxStorage, or Cast throws InvalidCastException when the
        // sequence is enumerated.
        return storages.Cast<BoxStorage>()
            .Distinct(new BoxStorageEqualityComparer(BoxEqualityStrategy.ByAll));
    }

    public async Task<bool> CheckStorageAlreadyExists(Storage storage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var storages =
            await _storageProvider.GetAllByVendorType(storage.StorageType.VendorType, cancellationToken)
                .ConfigureAwait(false);

        // Returns false when the provider yields no storages for the vendor; the argument must
        // itself be a BoxStorage or the cast throws.
        return storages.Cast<BoxStorage>()
            .Any(o => new BoxStorageEqualityComparer(BoxEqualityStrategy.ByAll)
                .Equals(o, (BoxStorage)storage));
    }
}
