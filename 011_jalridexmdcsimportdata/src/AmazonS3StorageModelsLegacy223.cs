/*
 * Data-contract models for an Amazon S3 storage import. The request extends the shared
 * import-request base with three serialized members: a credentials object, a source object that
 * holds the bucket and folder, and a storage-type value.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Data model class for Amazon S3 Storage Import Request
    /// </summary>
    [DataContract]
    public sealed class AmazonS3StorageImportRequestLegacy223 : StorageImportRequestLegacy223
    {
        [DataMember]
        public AmazonS3CredentialsLegacy223 AmazonS3Credentials { get; set; }

        [DataMember]
        public AmazonS3SourceLegacy223 AmazonS3Source { get; set; }

        /// <summary>
        /// Defaults to a new instance, so a request created in code has a storage type without one
        /// being assigned.
        /// </summary>
        [DataMember]
        public AmazonS3StorageType AmazonS3StorageType { get; set; } = new AmazonS3StorageType();
    }

    [DataContract]
    public sealed class AmazonS3CredentialsLegacy223 : StorageCredentialsLegacy223
    {
        [DataMember]
        public string ServiceUrl { get; set; }

        [DataMember]
        public string AccessKeyId { get; set; }

        [DataMember]
        public string SecretAccessKey { get; set; }

        [DataMember]
        public string RegionEndpoint { get; set; }

        /// <summary>
        /// UseIamRole is a separate flag next to the key pair, and nothing in this class links it
        /// to AccessKeyId, SecretAccessKey or AssumeRoleArn.
        /// </summary>
        [DataMember]
        public bool UseIamRole { get; set; }

        [DataMember]
        public string AssumeRoleArn { get; set; }

    }

    /// <summary>
    /// This source type is also used by the S3-compatible import request.
    /// </summary>
    [DataContract]
    public sealed class AmazonS3SourceLegacy223 : StorageSourceLegacy223
    {
        [DataMember]
        public string BucketName { get; set; }

        [DataMember]
        public string FolderLocation { get; set; }
    }
}
