/*
 * Data contracts for imports from Amazon S3 and S3-compatible storage. Both request types reuse
 * the same credential and source classes and differ only in property names and storage-type value.
 * Each storage-type value is created non-null on construction.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class S3CompatibleStorageImportRequestLegacy217 : StorageImportRequestLegacy217 
{
    /// <summary>
    /// Typed as the Amazon S3 credential class, so both request kinds share one shape: service URL,
    /// keys, region and IAM flag.
    /// </summary>
    [DataMember] public AmazonS3CredentialsLegacy217? S3CompatibleCredentials { get; set; }
    [DataMember] public AmazonS3SourceLegacy217? S3CompatibleSource { get; set; }
    [DataMember] public S3CompatibleStorageType S3CompatibleStorageType { get; set; } = new();
    
}

[DataContract]
public sealed class AmazonS3StorageImportRequestLegacy217 : StorageImportRequestLegacy217
{
    [DataMember] public AmazonS3CredentialsLegacy217? AmazonS3Credentials { get; set; }
    [DataMember] public AmazonS3SourceLegacy217? AmazonS3Source { get; set; }
    [DataMember] public AmazonS3StorageType AmazonS3StorageType { get; set; } = new();
}

[DataContract]
public sealed class AmazonS3CredentialsLegacy217 : StorageCredentialsLegacy217
{
    [DataMember] public string? ServiceUrl { get; set; }
    [DataMember] public string? AccessKeyId { get; set; }
    [DataMember] public string? SecretAccessKey { get; set; }
    [DataMember] public string? RegionEndpoint { get; set; }
    /// <summary>
    /// A plain bool, so a missing member deserializes as false.
    /// </summary>
    [DataMember] public bool UseIamRole { get; set; }
}

[DataContract]
public sealed class AmazonS3SourceLegacy217 : StorageSourceLegacy217
{
    [DataMember] public string? BucketName { get; set; }
    [DataMember] public string? FolderLocation { get; set; }
}
