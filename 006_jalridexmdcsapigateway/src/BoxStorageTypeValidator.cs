/*
 * Accepts a storage type only when the vendor is Box, the protocol is BoxSdk and the category is
 * Cloud.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class BoxStorageTypeValidator : IStorageTypeValidator
    {
        public bool IsStorageTypeValid(StorageType storageType) =>
            storageType.VendorType == StorageVendorType.Box &&
            storageType.ProtocolType == StorageProtocolType.BoxSdk &&
            storageType.CategoryType == StorageCategoryType.Cloud;
    }
}
