/*
 * DataContract storage record whose constructor sets StorageType to a new AzureFilesStorageType
 * instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class AzureFilesStorageLegacy213 : StorageLegacy213
    {
        public AzureFilesStorageLegacy213()
        {
            StorageType = new AzureFilesStorageType();
        }
    }
}
