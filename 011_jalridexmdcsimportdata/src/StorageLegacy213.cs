/*
 * Data contracts for storages in a 2.1.3 export, each with a scan config, a vendor source and
 * vendor credentials. The abstract bases carry no members; the concrete source and credential
 * classes for Amazon S3, OneDrive, Box, SMB and Azure Blob hold the vendor fields.
 * WithTypeJsonConverter is attached to StorageLegacy213, so Json.NET hands it every storage of
 * this type to read.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// A storage of a 2.1.3 export: one list of storages whose concrete kind, source and
    /// credentials are told by "$type" markers, as in 2.1.2.
    /// </summary>
    [JsonConverter(typeof(WithTypeJsonConverter<StorageLegacy213>))]
    [DataContract]
    public abstract class StorageLegacy213
    {
        /// <summary>
        /// Every storage starts with a default scan config, so ScanConfig is non-null unless
        /// replaced.
        /// </summary>
        protected StorageLegacy213() => ScanConfig = new ScanConfigLegacy213();

        [DataMember] public string Id { get; set; }

        [DataMember] public string Name { get; set; }

        /// <summary>
        /// StorageType is a separate member from the concrete subclass; nothing here checks that
        /// they agree.
        /// </summary>
        [DataMember] public StorageType StorageType { get; set; }

        /// <summary>
        /// Declared with the abstract type; the instance read is one of the vendor source classes
        /// below.
        /// </summary>
        [DataMember] public StorageSourceLegacy213 Source { get; set; }

        [DataMember] public StorageCredentialsLegacy213 StorageCredentials { get; set; }

        [DataMember] public ScanConfigLegacy213 ScanConfig { get; set; }
    }

    /// <summary>
    /// Empty base, so every field of a source sits on its vendor subclass.
    /// </summary>
    [DataContract]
    public abstract class StorageSourceLegacy213
    {
    }

    [DataContract]
    public abstract class StorageCredentialsLegacy213
    {
    }

    [DataContract]
    public sealed class AmazonS3CredentialsLegacy213 : StorageCredentialsLegacy213
    {
        /// <summary>
        /// Credentials for an S3 storage; pairs with AmazonS3SourceLegacy213.
        /// </summary>
        [DataMember] public string ServiceUrl { get; set; }
        [DataMember] public string AccessKeyId { get; set; }
        [DataMember] public string SecretAccessKey { get; set; }
        [DataMember] public string RegionEndpoint { get; set; }
        [DataMember] public bool UseIamRole { get; set; }
    }

    [DataContract]
    public sealed class AmazonS3SourceLegacy213 : StorageSourceLegacy213
    {
        /// <summary>
        /// The bucket plus a folder inside it locate the files.
        /// </summary>
        [DataMember] public string BucketName { get; set; }
        [DataMember] public string FolderLocation { get; set; }
    }

    [DataContract]
    public sealed class OneDriveCredentialsLegacy213 : StorageCredentialsLegacy213
    {
        [DataMember] public string TenantId { get; set; }
        [DataMember] public string ClientId { get; set; }
        [DataMember] public string ClientSecret { get; set; }
    }

    [DataContract]
    public sealed class OneDriveSourceLegacy213 : StorageSourceLegacy213
    {
        /// <summary>
        /// A OneDrive source is selected by group alone.
        /// </summary>
        [DataMember] public string Group { get; set; }
    }

    [DataContract]
    public sealed class BoxCredentialsLegacy213 : StorageCredentialsLegacy213
    {
        [DataMember] public string ClientId { get; set; }
        [DataMember] public string ClientSecret { get; set; }
        [DataMember] public string EnterpriseId { get; set; }
        [DataMember] public string PrivateKey { get; set; }
        [DataMember] public string JwtPrivateKeyPassword { get; set; }
        [DataMember] public string JwtPublicKeyId { get; set; }
    }

    [DataContract]
    public sealed class BoxSourceLegacy213 : StorageSourceLegacy213
    {
        /// <summary>
        /// A Box source names a user by name and id, and a folder path.
        /// </summary>
        [DataMember] public string UserName { get; set; }
        [DataMember] public string UserId { get; set; }
        [DataMember] public string FolderPath { get; set; }
    }

    /// <summary>
    /// Shared by SMB compatible, Dell Isilon and Azure Files storages.
    /// </summary>
    [DataContract]
    public sealed class SmbCredentialsLegacy213 : StorageCredentialsLegacy213
    {
        [DataMember] public string User { get; set; }
        [DataMember] public string Password { get; set; }
        /// <summary>
        /// The server is held with the credentials, while the share path sits on
        /// SmbSourceLegacy213.
        /// </summary>
        [DataMember] public string Server { get; set; }
    }

    [DataContract]
    public sealed class SmbSourceLegacy213 : StorageSourceLegacy213
    {
        /// <summary>
        /// Kept as exported; nothing trims or checks it here.
        /// </summary>
        [DataMember] public string SharePath { get; set; }
    }

    [DataContract]
    public sealed class AzureBlobCredentialsLegacy213 : StorageCredentialsLegacy213
    {
        [DataMember] public string TenantId { get; set; }
        [DataMember] public string ClientId { get; set; }
        [DataMember] public string ClientSecret { get; set; }
        [DataMember] public string StorageAccount { get; set; }
    }

    [DataContract]
    public sealed class AzureBlobSourceLegacy213 : StorageSourceLegacy213
    {
        /// <summary>
        /// A blob source names only its container; the account sits in the credentials.
        /// </summary>
        [DataMember] public string Container { get; set; }
    }
}
