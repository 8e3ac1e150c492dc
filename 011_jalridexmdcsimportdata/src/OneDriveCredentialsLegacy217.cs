/*
 * Holds the tenant, client id and client secret of an older-format OneDrive entry; the upgrade
 * copies all three unchanged.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class OneDriveCredentialsLegacy217 : StorageCredentialsLegacy217
    {
        [DataMember]
        public string TenantId { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ClientSecret { get; set; }
    }
}
