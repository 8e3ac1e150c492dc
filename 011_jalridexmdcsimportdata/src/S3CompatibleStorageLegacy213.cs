/*
 * DataContract storage record whose constructor sets StorageType to a new S3CompatibleStorageType
 * instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class S3CompatibleStorageLegacy213 : StorageLegacy213
    {
        public S3CompatibleStorageLegacy213()
        {
            StorageType = new S3CompatibleStorageType();
        }
    }
}
