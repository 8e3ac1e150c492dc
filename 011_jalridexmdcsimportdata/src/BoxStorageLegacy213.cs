/*
 * DataContract storage record whose constructor sets StorageType to a new BoxStorageType instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class BoxStorageLegacy213 : StorageLegacy213
    {
        public BoxStorageLegacy213()
        {
            StorageType = new BoxStorageType();
        }
    }
}
