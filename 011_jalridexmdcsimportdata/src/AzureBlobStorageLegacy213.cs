/*
 * DataContract storage record whose constructor sets StorageType to a new AzureBlobStorageType
 * instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class AzureBlobStorageLegacy213 : StorageLegacy213
    {
        public AzureBlobStorageLegacy213()
        {
            StorageType = new AzureBlobStorageType();
        }
    }
}
