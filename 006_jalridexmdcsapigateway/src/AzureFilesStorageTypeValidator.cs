/*
 * Accepts a storage type only when its protocol is Azure Files SDK and its vendor is AzureBlob;
 * the category is not checked.
 */
namespace jalridex.mdcs.api.gateway;

using jalridex.mdcs.models;


internal sealed class AzureFilesStorageTypeValidator : IStorageTypeValidator
{
    public bool IsStorageTypeValid(StorageType storageType)
    {
        return storageType.ProtocolType == StorageProtocolType.AzureFilesSdk
            && storageType.VendorType == StorageVendorType.AzureBlob;
    }
}
