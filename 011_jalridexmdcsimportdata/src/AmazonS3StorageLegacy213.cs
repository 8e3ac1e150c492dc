/*
 * DataContract storage record whose constructor sets StorageType to a new AmazonS3StorageType
 * instance.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    [DataContract]
    internal sealed class AmazonS3StorageLegacy213 : StorageLegacy213
    {
        public AmazonS3StorageLegacy213()
        {
            StorageType = new AmazonS3StorageType();
        }
    }
}
