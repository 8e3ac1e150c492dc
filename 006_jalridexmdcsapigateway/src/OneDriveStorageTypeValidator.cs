/*
 * Accepts a storage type only when the vendor is OneDrive, the protocol is GraphSdk and the
 * category is Cloud.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class OneDriveStorageTypeValidator : IStorageTypeValidator
    {
        public bool IsStorageTypeValid(StorageType storageType) =>
            storageType.VendorType == StorageVendorType.OneDrive &&
            storageType.ProtocolType == StorageProtocolType.GraphSdk &&
            storageType.CategoryType == StorageCategoryType.Cloud;
    }
}
