/*
 * Checks two storage model behaviours: a stored BSON document with type discriminators
 * deserializes into the concrete Alibaba Cloud types, and the Azure Files sameness check compares
 * account, share and folder.
 */
using jalridex.mdcs.models;
using MongoDB.Bson.Serialization;
using Xunit;

namespace jalridex.mdcs.models.Tests;

public sealed class StorageTests
{
    [Fact]
    public void StoredAlibabaCloudStorage_ReadsBackAsItsOwnTypes()
    {
        // The _t arrays list the class chain, so deserializing as the base Storage yields an
        // AlibabaCloudStorage. The nested _t values pick the concrete source, credentials and
        // storage type.
        const string stored = "{ _t: ['Storage', 'AlibabaCloudStorage'], Name: 'oss', " +
                              "Source: { _t: 'AlibabaCloudSource', BucketName: 'bucket' }, " +
                              "StorageCredentials: { _t: 'AlibabaCloudCredentials', AccessKeyId: 'id' }, " +
                              "StorageType: { _t: ['StorageType', 'AlibabaCloudStorageType'], VendorType: 8 } }";

        // The cast throws InvalidCastException if the discriminator was not honoured.
        var read = (AlibabaCloudStorage)BsonSerializer.Deserialize<Storage>(stored);

        Assert.Equal(StorageVendorType.AlibabaCloud, read.StorageType.VendorType);
        Assert.Equal("id", read.StorageCredentials.AccessKeyId);
        Assert.Equal("bucket", read.Source.BucketName);
    }

    [Fact]
    public void AzureFilesStorage_IsSameOnlyWithSameAccountShareAndFolder()
    {
        // Builds storages that differ only in folder, so the two asserts isolate the folder's
        // effect.
        static AzureFilesStorage Make(string folder) => new()
        {
            StorageCredentials = new AzureFilesCredentials { AccountName = "acc", AccountKey = "key", ShareName = "share" },
            Source = new AzureFilesSource { FolderLocation = folder }
        };

        Assert.True(Make("a").IsSameStorage(Make("a")));
        Assert.False(Make("a").IsSameStorage(Make("b")));
    }
}
