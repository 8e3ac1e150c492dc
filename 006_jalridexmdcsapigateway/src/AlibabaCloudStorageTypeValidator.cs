/*
 * Accepts a storage type only when its protocol is Alibaba Cloud SDK, its category is object and
 * its vendor is Alibaba Cloud.
 */
namespace jalridex.mdcs.api.gateway;

using jalridex.mdcs.models;


internal sealed class AlibabaCloudStorageTypeValidator : IStorageTypeValidator
{
    public bool IsStorageTypeValid(StorageType storageType)
    {
        return storageType.ProtocolType == StorageProtocolType.AlibabaCloudSdk
            && storageType.CategoryType == StorageCategoryType.Object
            && storageType.VendorType == StorageVendorType.AlibabaCloud;
    }
}
