/*
 * DataContract storage record whose constructor sets StorageType to a new SmbCompatibleStorageType
 * instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class SmbCompatibleStorageLegacy213 : StorageLegacy213
    {
        public SmbCompatibleStorageLegacy213()
        {
            StorageType = new SmbCompatibleStorageType();
        }
    }
}
