/*
 * Data-contract models for a Box storage import. The request adds Box credentials, a Box source
 * and a storage type on top of the shared import-request base.
 */
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Data model class for Box Storage Import Request
    /// </summary>
    [DataContract]
    public sealed class BoxStorageImportRequestLegacy223 : StorageImportRequestLegacy223
    {
        [DataMember]
        public BoxCredentialsLegacy223 BoxCredentials { get; set; }

        [DataMember]
        public BoxSourceLegacy223 BoxSource { get; set; }

        /// <summary>
        /// Defaults to a new instance, so a request created in code carries a storage type even if
        /// the caller never sets one.
        /// </summary>
        [DataMember]
        public BoxStorageType BoxStorageType { get; set; } = new BoxStorageType();
    }

    [DataContract]
    public sealed class BoxCredentialsLegacy223 : StorageCredentialsLegacy223
    {
        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ClientSecret { get; set; }

        [DataMember]
        public string EnterpriseId { get; set; }

        /// <summary>
        /// PrivateKey, JwtPrivateKeyPassword and JwtPublicKeyId are kept as independent strings,
        /// and this model does not check them against each other.
        /// </summary>
        [DataMember]
        public string PrivateKey { get; set; }

        [DataMember]
        public string JwtPrivateKeyPassword { get; set; }

        [DataMember]
        public string JwtPublicKeyId { get; set; }
    }

    [DataContract]
    public sealed class BoxSourceLegacy223 : StorageSourceLegacy223
    {
        /// <summary>
        /// UserName, UserId and FolderPath are separate optional strings, and nothing here requires
        /// any of them to be set.
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string FolderPath { get; set; }
    }
}
