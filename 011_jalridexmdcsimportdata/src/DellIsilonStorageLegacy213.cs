/*
 * DataContract storage record whose constructor sets StorageType to a new DellIsilonStorageType
 * instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class DellIsilonStorageLegacy213 : StorageLegacy213
    {
        public DellIsilonStorageLegacy213()
        {
            StorageType = new DellIsilonStorageType();
        }
    }
}
