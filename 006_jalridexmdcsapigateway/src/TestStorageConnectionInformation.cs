/*
 * Holds a storage protocol type as its integer enum value, serialized under the name
 * StorageProtocolType.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

[DataContract]
internal sealed class TestStorageConnectionInformation
{
    internal TestStorageConnectionInformation(StorageProtocolType storageProtocolType)
    {
        StorageProtocolType = (int)storageProtocolType;
    }

    [DataMember(Name = "StorageProtocolType")]
    public int StorageProtocolType { get; set; }
}
