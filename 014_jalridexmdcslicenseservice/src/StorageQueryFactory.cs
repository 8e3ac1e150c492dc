/*
 * Picks the storage query for a vendor: Box gets duplicate detection backed by the storage
 * provider, and every other vendor gets the pass-through query.
 */
using System;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.service;

public sealed class StorageQueryFactory : IStorageQueryFactory
{
    private readonly IStorageProvider _storageProvider;

    public StorageQueryFactory(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
    }

    public IStorageCustomQuery Create(StorageVendorType storageVendorType)
    {
        // A new query object is built on each call; nothing is cached.
        return storageVendorType switch
        {
            StorageVendorType.Box => new BoxStorageCustomQuery(_storageProvider),
            _ => new FakeStorageCustomQuery()
        };
    }
}
