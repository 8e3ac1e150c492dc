using System.Runtime.Serialization;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Storage import request with SMB storage type
    /// </summary>
    [DataContract]
    public sealed class SmbStorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        /// <summary>
        /// Credentials for the SMB share. DataContractSerializer does not run constructors or
        /// initializers, so this is null when the saved data has no such member.
        /// </summary>
        [DataMember]
        public SmbCredentialsLegacy222 SmbCredentials { get; set; }
        /// <summary>
        /// Share location for this connection. Like the credentials, it stays null after
        /// deserialization if the member is absent.
        /// </summary>
        [DataMember]
        public SmbSourceLegacy222 SmbSource { get; set; }
        /// <summary>
        /// The initializer only applies when the request is built in code. A deserialized request
        /// keeps whatever the data holds, or null if the member is missing.
        /// </summary>
        [DataMember] public SmbCompatibleStorageType SmbCompatibleStorageType { get; set; } = new SmbCompatibleStorageType();
    }

    /// <summary>
    /// Storage import request with Dell Isilon storage type
    /// </summary>
    [DataContract]
    public sealed class DellIsilonStorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        /// <summary>
        /// Dell Isilon reuses the SMB credential shape. Code that reads SMB credentials can treat
        /// this the same way.
        /// </summary>
        [DataMember]
        public SmbCredentialsLegacy222 DellIsilonCredentials { get; set; }
        /// <summary>
        /// Dell Isilon reuses the SMB source shape, so the location is a share path.
        /// </summary>
        [DataMember]
        public SmbSourceLegacy222 DellIsilonSource { get; set; }
        /// <summary>
        /// The initializer does not run on deserialization. Expect null when the member is absent.
        /// </summary>
        [DataMember] public DellIsilonStorageType DellIsilonStorageType { get; set; } = new DellIsilonStorageType();
    }

    /// <summary>
    /// Storage import request with Azure Files storage type
    /// </summary>
    [DataContract]
    public sealed class AzureFilesStorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        /// <summary>
        /// Azure Files also reuses the SMB credential shape.
        /// </summary>
        [DataMember]
        public SmbCredentialsLegacy222 AzureFilesCredentials { get; set; }
        /// <summary>
        /// Azure Files reuses the SMB source shape, so the location is a share path.
        /// </summary>
        [DataMember]
        public SmbSourceLegacy222 AzureFilesSource { get; set; }
        /// <summary>
        /// The initializer is skipped by DataContractSerializer. Check for null after import.
        /// </summary>
        [DataMember] public AzureFilesStorageType AzureFilesStorageType { get; set; } = new AzureFilesStorageType();
    }

    /// <summary>
    /// SMB storage type details
    /// </summary>
    [DataContract]
    public sealed class SmbSourceLegacy222 : StorageSourceLegacy222
    {
        /// <summary>
        /// Smb share path
        /// </summary>
        [DataMember]
        public string SharePath { get; set; }
    }

    /// <summary>
    /// Storage import request with OneDrive storage type
    /// </summary>
    [DataContract]
    public sealed class OneDriveStorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        /// <summary>
        /// Tenant, client id and secret used for the OneDrive connection. This may be null after
        /// deserialization.
        /// </summary>
        [DataMember]
        public OneDriveCredentialsLegacy222 OneDriveCredentials { get; set; }
        /// <summary>
        /// The OneDrive location is identified by a group.
        /// </summary>
        [DataMember]
        public OneDriveSourceLegacy222 OneDriveSource { get; set; }
        /// <summary>
        /// The initializer is skipped when deserializing, so this can be null.
        /// </summary>
        [DataMember] public OneDriveStorageType OneDriveStorageType { get; set; } = new OneDriveStorageType();
    }
    
    /// <summary>
    /// OneDrive storage type credentials
    /// </summary>
    [DataContract]
    public sealed class OneDriveCredentialsLegacy222 : StorageCredentialsLegacy222
    {
        /// <summary>
        /// Tenant Id
        /// </summary>
        [DataMember]
        public string TenantId { get; set; }

        /// <summary>
        /// Client Id
        /// </summary>
        [DataMember]
        public string ClientId { get; set; }

        /// <summary>
        /// Client Secret
        /// </summary>
        [DataMember]
        public string ClientSecret { get; set; }
    }

    /// <summary>
    /// OneDrive storage type details
    /// </summary>
    [DataContract]
    public sealed class OneDriveSourceLegacy222 : StorageSourceLegacy222
    {
        /// <summary>
        /// Group
        /// </summary>
        [DataMember]
        public string Group { get; set; }
    }

    /// <summary>
    /// Storage import request with S3 compatible storage type
    /// </summary>
    [DataContract]
    public sealed class S3CompatibleStorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        /// <summary>
        /// S3-compatible storage shares the AWS S3 credential and source shapes with
        /// AmazonS3StorageImportRequestLegacy222.
        /// </summary>
        [DataMember]
        public AmazonS3CredentialsLegacy222 S3CompatibleCredentials { get; set; }
        /// <summary>
        /// Bucket and folder within the S3-compatible service.
        /// </summary>
        [DataMember]
        public AmazonS3SourceLegacy222 S3CompatibleSource { get; set; }
        /// <summary>
        /// Only set when the request is built in code. It is not set by deserialization.
        /// </summary>
        [DataMember] public S3CompatibleStorageType S3CompatibleStorageType { get; set; } = new S3CompatibleStorageType();
    }

    /// <summary>
    /// Storage import request with AWS S3 storage type
    /// </summary>
    [DataContract]
    public sealed class AmazonS3StorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        /// <summary>
        /// Credentials for AWS S3, the same shape used by S3-compatible storage.
        /// </summary>
        [DataMember]
        public AmazonS3CredentialsLegacy222 AmazonS3Credentials { get; set; }
        /// <summary>
        /// Bucket and folder location for this connection.
        /// </summary>
        [DataMember]
        public AmazonS3SourceLegacy222 AmazonS3Source { get; set; }
        /// <summary>
        /// The initializer is skipped on deserialization. It is null if the member is missing.
        /// </summary>
        [DataMember] public AmazonS3StorageType AmazonS3StorageType { get; set; } = new AmazonS3StorageType();
    }

    /// <summary>
    /// AWS S3 storage type credentials
    /// </summary>
    [DataContract]
    public sealed class AmazonS3CredentialsLegacy222 : StorageCredentialsLegacy222
    {
        /// <summary>
        /// Service Url
        /// </summary>
        [DataMember]
        public string ServiceUrl { get; set; }

        /// <summary>
        /// Access Key Id
        /// </summary>
        [DataMember]
        public string AccessKeyId { get; set; }

        /// <summary>
        /// Secret Access Key
        /// </summary>
        [DataMember]
        public string SecretAccessKey { get; set; }

        /// <summary>
        /// Region Endpoint
        /// </summary>
        [DataMember]
        public string RegionEndpoint { get; set; }

        /// <summary>
        /// Use Iam Role
        /// </summary>
        [DataMember]
        public bool UseIamRole { get; set; }
    }

    /// <summary>
    /// AWS S3 storage type details
    /// </summary>
    [DataContract]
    public sealed class AmazonS3SourceLegacy222 : StorageSourceLegacy222
    {
        /// <summary>
        /// Bucket Name
        /// </summary>
        [DataMember]
        public string BucketName { get; set; }

        /// <summary>
        /// Folder Location
        /// </summary>
        [DataMember]
        public string FolderLocation { get; set; }
    }

    /// <summary>
    /// Storage import request with Box storage type
    /// </summary>
    [DataContract]
    public sealed class BoxStorageImportRequestLegacy222 : StorageImportRequestLegacy222
    {
        /// <summary>
        /// Box credentials hold both client id and secret and the JWT key fields. Any of them may
        /// be null.
        /// </summary>
        [DataMember]
        public BoxCredentialsLegacy222 BoxCredentials { get; set; }
        /// <summary>
        /// Box user and folder path for this connection.
        /// </summary>
        [DataMember]
        public BoxSourceLegacy222 BoxSource { get; set; }
        /// <summary>
        /// The initializer is skipped by DataContractSerializer, so this can be null after import.
        /// </summary>
        [DataMember] public BoxStorageType BoxStorageType { get; set; } = new BoxStorageType();
    }

    /// <summary>
    /// Box storage type credentials
    /// </summary>
    [DataContract]
    public sealed class BoxCredentialsLegacy222 : StorageCredentialsLegacy222
    {
        /// <summary>
        /// Client Id
        /// </summary>
        [DataMember]
        public string ClientId { get; set; }

        /// <summary>
        /// The client secret to connect to the specified sever
        /// </summary>
        [DataMember]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Enterprise id
        /// </summary>
        [DataMember]
        public string EnterpriseId { get; set; }

        /// <summary>
        /// Private RSA key (JWT strategy)
        /// </summary>
        [DataMember]
        public string PrivateKey { get; set; }

        /// <summary>
        /// Password for the private RSA key (JWT strategy)
        /// </summary>
        [DataMember]
        public string JwtPrivateKeyPassword { get; set; }

        /// <summary>
        /// Key ID of the private RSA key (JWT strategy)
        /// </summary>
        [DataMember]
        public string JwtPublicKeyId { get; set; }
    }

    /// <summary>
    /// Box storage type details
    /// </summary>
    [DataContract]
    public sealed class BoxSourceLegacy222 : StorageSourceLegacy222
    {
        /// <summary>
        /// User Name
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// User Id
        /// </summary>
        [DataMember]
        public string UserId { get; set; }

        /// <summary>
        /// Folder Path
        /// </summary>
        [DataMember]
        public string FolderPath { get; set; }
    }
}
