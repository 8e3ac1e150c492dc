/*
 * Default type description for Box storage, placing it in the cloud category with the Box SDK
 * protocol and Box vendor.
 */
namespace jalridex.mdcs.models;

public sealed class BoxStorageType : StorageType
{
    public override string Name { get; set; } = "Box";
    public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Cloud;
    public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.BoxSdk;
    public override StorageVendorType VendorType { get; set; } = StorageVendorType.Box;
}
