/*
 * Persisted storage record whose concrete subclass is restored from a stored discriminator, so
 * every subclass must appear in the known-types list.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace jalridex.mdcs.models;

[BsonDiscriminator(RootClass = true)]
[BsonKnownTypes(typeof(AmazonS3Storage), typeof(S3CompatibleStorage), typeof(OneDriveStorage), typeof(BoxStorage), typeof(AzureFilesStorage), typeof(DellIsilonStorage), typeof(SmbCompatibleStorage), typeof(AzureBlobStorage), typeof(AlibabaCloudStorage), typeof(GoogleCloudStorage))]
public abstract class Storage
{
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    public string Name { get; set; }

    public string ClientId { get; set; }

#nullable enable    
    public StorageSource? Source { get; set; }

    public StorageCredentials? StorageCredentials { get; set; }
#nullable disable

    /// <summary>
    /// Starts as a new instance, though the factory overwrites it with whatever config it is
    /// passed, possibly null.
    /// </summary>
    public ScanConfig ScanConfig { get; set; } = new ScanConfig();

    public abstract StorageType StorageType { get; set; }

    public abstract bool IsSameStorage(Storage storage);
}
