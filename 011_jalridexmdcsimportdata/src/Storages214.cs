/*
 * Provider-specific 214 storage entries, each adding credentials, a source and a storage-type
 * property to the shared base. The storage-type properties start from a new default value, so an
 * entry whose JSON lacks that key still has one after deserialization, while credentials and
 * source stay null when absent. Azure Files, Dell Isilon and SMB share the SMB credential and
 * source types, and S3-compatible shares the Amazon S3 ones, so only the property names tell them
 * apart in JSON.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class AzureBlobStorageImportRequestLegacy214 : StorageImportRequestLegacy214
    {
        [DataMember]
        public AzureBlobCredentialsLegacy214 AzureBlobCredentials { get; set; }
        [DataMember]
        public AzureBlobSourceLegacy214 AzureBlobSource { get; set; }
        [DataMember]
        public AzureBlobStorageType AzureBlobStorageType { get; set; } = new AzureBlobStorageType();
    }

    [DataContract]
    public sealed class SmbStorageImportRequestLegacy214 : StorageImportRequestLegacy214
    {
        [DataMember]
        public SmbCredentialsLegacy214 SmbCredentials { get; set; }
        [DataMember]
        public SmbSourceLegacy214 SmbSource { get; set; }
        /// <summary>
        /// The JSON key must be SmbCompatibleStorageType, matching the property name, not
        /// SmbStorageType.
        /// </summary>
        [DataMember]
        public SmbCompatibleStorageType SmbCompatibleStorageType { get; set; } = new SmbCompatibleStorageType();
    }

    /// <summary>
    /// Same fields as the SMB entry under different property names, so the JSON keys are
    /// DellIsilonCredentials and DellIsilonSource.
    /// </summary>
    [DataContract]
    public sealed class DellIsilonStorageImportRequestLegacy214 : StorageImportRequestLegacy214
    {
        [DataMember]
        public SmbCredentialsLegacy214 DellIsilonCredentials { get; set; }
        [DataMember]
        public SmbSourceLegacy214 DellIsilonSource { get; set; }
        [DataMember]
        public DellIsilonStorageType DellIsilonStorageType { get; set; } = new DellIsilonStorageType();
    }

    [DataContract]
    public sealed class AzureFilesStorageImportRequestLegacy214 : StorageImportRequestLegacy214
    {
        [DataMember]
        public SmbCredentialsLegacy214 AzureFilesCredentials { get; set; }
        [DataMember]
        public SmbSourceLegacy214 AzureFilesSource { get; set; }
        [DataMember]
        public AzureFilesStorageType AzureFilesStorageType { get; set; } = new AzureFilesStorageType();
    }

    [DataContract]
    public sealed class OneDriveStorageImportRequestLegacy214 : StorageImportRequestLegacy214
    {
        [DataMember]
        public OneDriveCredentialsLegacy214 OneDriveCredentials { get; set; }
        [DataMember]
        public OneDriveSourceLegacy214 OneDriveSource { get; set; }
        [DataMember]
        public OneDriveStorageType OneDriveStorageType { get; set; } = new OneDriveStorageType();
    }

    /// <summary>
    /// Uses the Amazon S3 credential and source types under S3Compatible names; the upgrade maps
    /// them into the 217 Amazon S3 types.
    /// </summary>
    [DataContract]
    public sealed class S3CompatibleStorageImportRequestLegacy214 : StorageImportRequestLegacy214
    {
        [DataMember]
        public AmazonS3CredentialsLegacy214 S3CompatibleCredentials { get; set; }
        [DataMember]
        public AmazonS3SourceLegacy214 S3CompatibleSource { get; set; }
        [DataMember]
        public S3CompatibleStorageType S3CompatibleStorageType { get; set; } = new S3CompatibleStorageType();
    }

    [DataContract]
    public sealed class AmazonS3StorageImportRequestLegacy214 : StorageImportRequestLegacy214
    {
        [DataMember]
        public AmazonS3CredentialsLegacy214 AmazonS3Credentials { get; set; }
        [DataMember]
        public AmazonS3SourceLegacy214 AmazonS3Source { get; set; }
        [DataMember]
        public AmazonS3StorageType AmazonS3StorageType { get; set; } = new AmazonS3StorageType();
    }
}
