/*
 * Holds one product activation license as a MongoDB document: the key, product, expiry date,
 * deployment, a separate user limit for each storage type, and the raw license content.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models;

public sealed class ActivationLicense
{
    /// <summary>
    /// The id is stored as an ObjectId but exposed as a string, and it is left out of the document
    /// while it is null.
    /// </summary>
    [BsonId]
    [BsonRepresentation(BsonType.ObjectId)]
    [BsonIgnoreIfDefault]
    public string Id { get; set; }
    public string ActivationKey { get; set; }
    public string ProductId { get; set; }
    public string ProductName { get; set; }
    /// <summary>
    /// Stored as a date only, without a time of day.
    /// </summary>
    [BsonDateTimeOptions(DateOnly = true)]
    public DateTime Expiration { get; set; }
    public string DeploymentId { get; set; }
    public long AmazonS3UserLimit { get; set; }
    public long OneDriveUserLimit { get; set; }
    public long BoxUserLimit { get; set; }
    public long SmbUserLimit { get; set; }
    public long AzureBlobUserLimit { get; set; }
    public long AlibabaCloudUserLimit { get; set; }
    public long GoogleCloudUserLimit { get; set; }
    public long AzureFilesUserLimit { get; set; }
    public string LicenseContent { get; set; }
}
