/*
 * Describes one Azure Blob entry of the older import config; its storage type starts as a new
 * instance, so JSON omitting it still yields a non-null value.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class AzureBlobStorageImportRequestLegacy217 : StorageImportRequestLegacy217
    {
        [DataMember]
        public AzureBlobCredentialsLegacy217 AzureBlobCredentials { get; set; }

        [DataMember]
        public AzureBlobSourceLegacy217 AzureBlobSource { get; set; }

        [DataMember]
        public AzureBlobStorageType AzureBlobStorageType { get; set; } = new();
    }
}
