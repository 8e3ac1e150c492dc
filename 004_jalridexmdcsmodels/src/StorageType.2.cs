/*
 * Persisted description of a storage's category, protocol and vendor, stored with a discriminator
 * so the concrete type class is restored on read.
 */
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

/// <summary>
/// New type classes belong in this list so the driver knows them when reading.
/// </summary>
[BsonDiscriminator(RootClass = true)]
[BsonKnownTypes(typeof(AmazonS3StorageType), typeof(AzureFilesStorageType), typeof(BoxStorageType), typeof(DellIsilonStorageType), typeof(OneDriveStorageType), typeof(S3CompatibleStorageType), typeof(SmbCompatibleStorageType), typeof(AzureBlobStorageType), typeof(AlibabaCloudStorageType), typeof(GoogleCloudStorageType))]
public abstract class StorageType
{
    public abstract string Name { get; set; }

    public abstract StorageCategoryType CategoryType { get; set; }

    public abstract StorageProtocolType ProtocolType { get; set; }

    public abstract StorageVendorType VendorType { get; set; }
}
