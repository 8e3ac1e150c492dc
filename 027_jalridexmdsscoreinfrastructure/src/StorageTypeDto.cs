/*
 * Describes a storage type by its name plus category, protocol and vendor types; StorageDto fills
 * it through a converter.
 */
using System;

namespace jalridex.mdss.core.infrastructure
{
    [Serializable]
    public sealed class StorageTypeDto
    {
        public string Name { get; set; }

        public StorageCategoryTypeDto CategoryType { get; set; }

        public StorageProtocolTypeDto ProtocolType { get; set; }

        public StorageVendorTypeDto VendorType { get; set; }
    }
}
