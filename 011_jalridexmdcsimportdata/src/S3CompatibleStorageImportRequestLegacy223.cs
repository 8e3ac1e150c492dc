/*
 * Data-contract model for an import from S3-compatible storage. It reuses the Amazon S3 credential
 * and source classes and adds its own storage type.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Data model class for S3 Compatible Storage Import Request
    /// </summary>
    [DataContract]
    public sealed class S3CompatibleStorageImportRequestLegacy223 : StorageImportRequestLegacy223
    {
        /// <summary>
        /// Uses the same type as the Amazon request, so ServiceUrl, AccessKeyId and the other
        /// credential fields are shared between the two request kinds.
        /// </summary>
        [DataMember]
        public AmazonS3CredentialsLegacy223 S3CompatibleCredentials { get; set; }

        [DataMember]
        public AmazonS3SourceLegacy223 S3CompatibleSource { get; set; }

        /// <summary>
        /// Defaults to a new instance, so a request created in code carries this storage type
        /// unless it is replaced.
        /// </summary>
        [DataMember]
        public S3CompatibleStorageType S3CompatibleStorageType { get; set; } = new S3CompatibleStorageType();
    }
}
