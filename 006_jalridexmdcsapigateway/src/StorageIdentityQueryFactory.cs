/*
 * Chooses a storage identity query by the storage's protocol type. It casts the storage to the
 * matching concrete class and passes it with the storage provider.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class StorageIdentityQueryFactory : IStorageIdentityQueryFactory
{
    private readonly IStorageProvider _storageProvider;

    public StorageIdentityQueryFactory(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
    }

    public IStorageIdentityQuery Create(Storage storage)
    {
        // The cast follows ProtocolType, so a storage whose protocol and concrete class disagree
        // throws InvalidCastException. A null storage fails when StorageType is read. Protocols
        // without an arm, such as AlibabaCloudSdk and GoogleCloudSdk, throw
        // ArgumentOutOfRangeException naming storage.
        return storage.StorageType.ProtocolType switch
        {
            StorageProtocolType.AwsSdk       => new AwsSdkStorageIdentityQuery(_storageProvider, (AwsSdkStorage)storage),
            StorageProtocolType.GraphSdk     => new OneDriveStorageIdentityQuery(_storageProvider, (OneDriveStorage)storage),
            StorageProtocolType.BoxSdk       => new BoxStorageIdentityQuery(_storageProvider, (BoxStorage)storage),
            StorageProtocolType.Smb          => new SmbStorageIdentityQuery(_storageProvider, (SmbStorage)storage),
            StorageProtocolType.AzureBlobSdk => new AzureBlobStorageIdentityQuery(_storageProvider, (AzureBlobStorage)storage),
            _                                           => throw new ArgumentOutOfRangeException(nameof(storage))
        };
    }
}
