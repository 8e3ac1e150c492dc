/*
 * Describes one Azure Files entry of the older import config using SMB credential and source
 * types; its storage type defaults to a new instance when JSON omits it.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class AzureFilesStorageImportRequestLegacy217 : StorageImportRequestLegacy217
    {
        [DataMember]
        public SmbCredentialsLegacy217 AzureFilesCredentials { get; set; }

        [DataMember]
        public SmbSourceLegacy217 AzureFilesSource { get; set; }

        [DataMember]
        public AzureFilesStorageType AzureFilesStorageType { get; set; } = new();
    }
}
