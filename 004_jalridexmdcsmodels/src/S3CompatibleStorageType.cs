/*
 * Default type description for S3-compatible storage, placing it in the object category with the
 * AWS SDK protocol and S3-compatible vendor.
 */
namespace jalridex.mdcs.models;

public sealed class S3CompatibleStorageType : StorageType
{
    public override string Name { get; set; } = "S3 Compatible";
    public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Object;
    public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.AwsSdk;
    public override StorageVendorType VendorType { get; set; } = StorageVendorType.S3Compatible;
}
