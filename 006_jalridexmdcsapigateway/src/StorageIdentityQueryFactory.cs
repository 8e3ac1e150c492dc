using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Builds the identity query that matches a storage's protocol.
/// </summary>
internal sealed class StorageIdentityQueryFactory : IStorageIdentityQueryFactory
{
    private readonly IStorageProvider _storageProvider;

    public StorageIdentityQueryFactory(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
    }

    public IStorageIdentityQuery Create(Storage storage)
    {
        // The switch reads the protocol type, while the casts rely on the concrete class. A
        // storage whose protocol does not match its runtime type throws InvalidCastException.
        return storage.StorageType.ProtocolType switch
        {
            StorageProtocolType.AmazonS3     => new AwsSdkStorageIdentityQuery(_storageProvider, (AwsSdkStorage)storage),
            StorageProtocolType.OneDrive     => new OneDriveStorageIdentityQuery(_storageProvider, (OneDriveStorage)storage),
            StorageProtocolType.Box          => new BoxStorageIdentityQuery(_storageProvider, (BoxStorage)storage),
            StorageProtocolType.SMB          => new SmbStorageIdentityQuery(_storageProvider, (SmbStorage)storage),
            StorageProtocolType.AzureBlob    => new AzureBlobStorageIdentityQuery(_storageProvider, (AzureBlobStorage)storage),
            _                                           => throw new ArgumentOutOfRangeException(nameof(storage))
        };
    }
}
