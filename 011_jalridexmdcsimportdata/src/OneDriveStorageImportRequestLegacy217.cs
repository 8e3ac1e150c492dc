/*
 * Describes one OneDrive entry of the older import config; its storage type starts as a new
 * instance, so JSON omitting it still yields a non-null value.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    public sealed class OneDriveStorageImportRequestLegacy217 : StorageImportRequestLegacy217
    {
        [DataMember]
        public OneDriveCredentialsLegacy217 OneDriveCredentials { get; set; }

        [DataMember]
        public OneDriveSourceLegacy217 OneDriveSource { get; set; }

        [DataMember]
        public OneDriveStorageType OneDriveStorageType { get; set; } = new();
    }
}
