/*
 * Accepts a storage type only when its protocol is Google Cloud SDK, its category is object and
 * its vendor is Google Cloud.
 */
namespace jalridex.mdcs.api.gateway;

using jalridex.mdcs.models;


internal sealed class GoogleCloudStorageTypeValidator : IStorageTypeValidator
{
    public bool IsStorageTypeValid(StorageType storageType)
    {
        return storageType.ProtocolType == StorageProtocolType.GoogleCloudSdk
            && storageType.CategoryType == StorageCategoryType.Object
            && storageType.VendorType == StorageVendorType.GoogleCloud;
    }
}
