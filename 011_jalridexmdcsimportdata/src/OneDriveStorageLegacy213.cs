/*
 * DataContract storage record whose constructor sets StorageType to a new OneDriveStorageType
 * instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class OneDriveStorageLegacy213 : StorageLegacy213
    {
        public OneDriveStorageLegacy213()
        {
            StorageType = new OneDriveStorageType();
        }
    }
}
