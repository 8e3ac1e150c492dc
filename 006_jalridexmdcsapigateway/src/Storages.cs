/*
 * Response shapes for five storage providers, each extending StorageDto with its own provider
 * fields. Each has a public empty constructor that leaves those fields unset. Each also has an
 * internal constructor that runs the base constructor with the storage and core pool, then copies
 * the provider fields by casting storage.StorageCredentials and storage.Source to that provider's
 * credential and source types. BoxConfig and BoxAppSettings describe a Box settings document under
 * fixed serialized member names.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    #region Specific Storage DTOs

    [DataContract]
    public sealed class AmazonS3StorageDto : StorageDto
    {
        [DataMember]
        public string? ServiceUrl { get; set; }
        [DataMember]
        public string? BucketName { get; set; }
        [DataMember]
        public string? RegionEndpoint { get; set; }
        [DataMember]
        public string? FolderLocation { get; set; }
        [DataMember]
        public bool UseIamRole { get; set; }
        [DataMember]
        public string? AccessKeyId { get; set; }
        [DataMember]
        public string? AssumeRoleArn { get; set; }

        /// <summary>
        /// Leaves every provider field null and UseIamRole false.
        /// </summary>
        public AmazonS3StorageDto()
        {
        }

        /// <summary>
        /// A storage whose credentials are not AmazonS3Credentials, or whose source is not
        /// AmazonS3Source, throws InvalidCastException. A null credentials or source object passes
        /// the cast but throws NullReferenceException when its member is read.
        /// </summary>
        internal AmazonS3StorageDto(Storage storage, CorePoolDto corePoolDto)
            : base(storage, corePoolDto)
        {
            ServiceUrl = ((AmazonS3Credentials)storage.StorageCredentials).ServiceUrl;
            RegionEndpoint = ((AmazonS3Credentials)storage.StorageCredentials).RegionEndpoint;
            BucketName = ((AmazonS3Source)storage.Source).BucketName;
            FolderLocation = ((AmazonS3Source)storage.Source).FolderLocation;
            UseIamRole = ((AmazonS3Credentials)storage.StorageCredentials).UseIamRole;
            AccessKeyId = ((AmazonS3Credentials)storage.StorageCredentials).AccessKeyId;
            AssumeRoleArn = ((AmazonS3Credentials)storage.StorageCredentials).AssumeRoleArn;
        }
    }

    [DataContract]
    public sealed class AzureBlobStorageDto : StorageDto
    {
        [DataMember]
        public string? TenantId { get; set; }
        [DataMember]
        public string? StorageAccount { get; set; }
        [DataMember]
        public string? ClientId { get; set; }
        [DataMember]
        public string? Container { get; set; }

        public AzureBlobStorageDto()
        {
        }

        /// <summary>
        /// Same pattern as the S3 mapping: TenantId, StorageAccount and ClientId come from
        /// AzureBlobCredentials and Container comes from AzureBlobSource, so any other credential
        /// or source type throws InvalidCastException.
        /// </summary>
        internal AzureBlobStorageDto(Storage storage, CorePoolDto corePoolDto)
            : base(storage, corePoolDto)
        {
            TenantId = ((AzureBlobCredentials)storage.StorageCredentials).TenantId;
            StorageAccount = ((AzureBlobCredentials)storage.StorageCredentials).StorageAccount;
            ClientId = ((AzureBlobCredentials)storage.StorageCredentials).ClientId;
            Container = ((AzureBlobSource)storage.Source).Container;
        }
    }

    [DataContract]
    public sealed class BoxConfig
    {
        /// <summary>
        /// The Name values set the serialized keys, so this class reads and writes boxAppSettings
        /// and enterpriseID, not BoxAppSettings and EnterpriseId.
        /// </summary>
        [DataMember(Name = "boxAppSettings")]
        public BoxAppSettings? BoxAppSettings { get; set; }
        [DataMember(Name = "enterpriseID")]
        public string? EnterpriseId { get; set; }
    }

    [DataContract]
    public sealed class BoxAppSettings
    {
        /// <summary>
        /// The same renaming applies here: clientID, clientSecret and appAuth are the serialized
        /// keys.
        /// </summary>
        [DataMember(Name = "clientID")]
        public string? ClientId { get; set; }
        [DataMember(Name = "clientSecret")]
        public string? ClientSecret { get; set; }
        [DataMember(Name = "appAuth")]
        public AppAuth? AppAuth { get; set; }
    }

    public sealed class BoxStorageDto : StorageDto
    {
        [DataMember]
        public string? EnterpriseId { get; set; }
        [DataMember]
        public string? ClientId { get; set; }
        [DataMember]
        public string? UserName { get; set; }
        [DataMember]
        public string? GroupName { get; set; }
        [DataMember]
        public string? UserId { get; set; }
        [DataMember]
        public string? FolderPath { get; set; }

        public BoxStorageDto()
        {
        }

        /// <summary>
        /// EnterpriseId and ClientId come from BoxCredentials, and UserName, GroupName, UserId and
        /// FolderPath come from BoxSource. A storage of another provider throws
        /// InvalidCastException on the first cast.
        /// </summary>
        internal BoxStorageDto(Storage storage, CorePoolDto corePoolDto)
            : base(storage, corePoolDto)
        {
            ClientId = ((BoxCredentials)storage.StorageCredentials).ClientId;
            EnterpriseId = ((BoxCredentials)storage.StorageCredentials).EnterpriseId;
            UserName = ((BoxSource)storage.Source).UserName;
            GroupName = ((BoxSource)storage.Source).GroupName;
            UserId = ((BoxSource)storage.Source).UserId;
            FolderPath = ((BoxSource)storage.Source).FolderPath;
        }
    }

    [DataContract]
    public sealed class OneDriveStorageDto : StorageDto
    {
        [DataMember]
        public string? TenantId { get; set; }
        [DataMember]
        public string? ClientId { get; set; }
        [DataMember]
        public string? Group { get; set; }

        public OneDriveStorageDto()
        {
        }

        /// <summary>
        /// TenantId and ClientId come from OneDriveCredentials and Group comes from OneDriveSource,
        /// and mismatched types throw InvalidCastException.
        /// </summary>
        internal OneDriveStorageDto(Storage storage, CorePoolDto corePoolDto)
            : base(storage, corePoolDto)
        {
            TenantId = ((OneDriveCredentials)storage.StorageCredentials).TenantId;
            ClientId = ((OneDriveCredentials)storage.StorageCredentials).ClientId;
            Group = ((OneDriveSource)storage.Source).Group;
        }
    }

    [DataContract]
    public sealed class SmbStorageDto : StorageDto
    {
        [DataMember]
        public string? User { get; set; }
        [DataMember]
        public string? Server { get; set; }
        [DataMember]
        public string? SharePath { get; set; }

        public SmbStorageDto()
        {
        }

        /// <summary>
        /// User and Server come from SmbCredentials while SharePath comes from SmbSource, so the
        /// server is part of the credentials rather than the source.
        /// </summary>
        internal SmbStorageDto(Storage storage, CorePoolDto corePoolDto)
            : base(storage, corePoolDto)
        {
            User = ((SmbCredentials)storage.StorageCredentials).User;
            Server = ((SmbCredentials)storage.StorageCredentials).Server;
            SharePath = ((SmbSource)storage.Source).SharePath;
        }
    }

    #endregion
}
