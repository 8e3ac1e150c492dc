/*
 * Describes a storage type by its name plus category, protocol and vendor enums from the models
 * layer, serialized as one contract.
 */
using System.Runtime.Serialization;

using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class StorageTypeDto
    {
        [DataMember]
        public string? Name { get; set; }

        [DataMember]
        public StorageCategoryType CategoryType { get; set; }

        [DataMember]
        public StorageProtocolType ProtocolType { get; set; }

        [DataMember]
        public StorageVendorType VendorType { get; set; }
    }
}
