/*
 * Data-contract credential and source models for a OneDrive storage import, built on the shared
 * storage credential and source bases.
 */
using System.Runtime.Serialization;
namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class OneDriveCredentialsLegacy223 : StorageCredentialsLegacy223
    {
        [DataMember]
        public string TenantId { get; set; }
        [DataMember]
        public string ClientId { get; set; }
        [DataMember]
        public string ClientSecret { get; set; }
    }

    [DataContract]
    public sealed class OneDriveSourceLegacy223 : StorageSourceLegacy223
    {
        /// <summary>
        /// Group is the only source field this type adds.
        /// </summary>
        [DataMember]
        public string Group { get; set; }
    }
}
