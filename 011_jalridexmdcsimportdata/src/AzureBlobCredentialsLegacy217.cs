/*
 * Holds the four Azure Blob credential fields of an older-format entry, which the upgrade to 222
 * copies field by field.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class AzureBlobCredentialsLegacy217 : StorageCredentialsLegacy217
    {
        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ClientSecret { get; set; }

        [DataMember]
        public string StorageAccount { get; set; }
    }
}
