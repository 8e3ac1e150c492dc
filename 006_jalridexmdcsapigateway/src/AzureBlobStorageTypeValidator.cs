/*
 * Accepts a storage type only when vendor, protocol and category all match: AzureBlob,
 * AzureBlobSdk and Object.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class AzureBlobStorageTypeValidator : IStorageTypeValidator
    {
        public bool IsStorageTypeValid(StorageType storageType) =>
            storageType.VendorType == StorageVendorType.AzureBlob &&
            storageType.ProtocolType == StorageProtocolType.AzureBlobSdk &&
            storageType.CategoryType == StorageCategoryType.Object;
    }
}
