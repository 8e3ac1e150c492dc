/*
 * Describes one plain SMB entry of the older import config; its storage type defaults to a new
 * instance, so JSON lacking it still gives a non-null value.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class SmbStorageImportRequestLegacy217 : StorageImportRequestLegacy217
    {
        [DataMember]
        public SmbCredentialsLegacy217 SmbCredentials { get; set; }

        [DataMember]
        public SmbSourceLegacy217 SmbSource { get; set; }

        [DataMember]
        public SmbCompatibleStorageType SmbCompatibleStorageType { get; set; } = new();
    }
}
