/*
 * Describes one Dell Isilon entry of the older import config using SMB credential and source
 * types; its storage type defaults to a new instance when JSON omits it.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class DellIsilonStorageImportRequestLegacy217 : StorageImportRequestLegacy217
    {
        [DataMember]
        public SmbCredentialsLegacy217 DellIsilonCredentials { get; set; }

        [DataMember]
        public SmbSourceLegacy217 DellIsilonSource { get; set; }

        [DataMember]
        public DellIsilonStorageType DellIsilonStorageType { get; set; } = new();
    }
}
