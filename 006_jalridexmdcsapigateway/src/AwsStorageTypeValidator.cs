using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// S3 storage must use the S3 protocol in the cloud object storage category; the vendor may be
    /// AmazonS3 or S3Compatible.
    /// </summary>
    internal sealed class AwsStorageTypeValidator : IStorageTypeValidator
    {
        public bool IsStorageTypeValid(StorageType storageType) =>
            storageType.ProtocolType == StorageProtocolType.AwsSdk &&
            storageType.CategoryType == StorageCategoryType.Object &&
            storageType.VendorType is
                StorageVendorType.AmazonS3 or
                StorageVendorType.S3Compatible;
    }
}
