/*
 * Default type description for OneDrive, placing it in the cloud category with the Graph SDK
 * protocol and OneDrive vendor.
 */
namespace jalridex.mdcs.models;

public sealed class OneDriveStorageType: StorageType
{
	public override string Name { get; set; } = "OneDrive";
	public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Cloud;
	public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.GraphSdk;
	public override StorageVendorType VendorType { get; set; } = StorageVendorType.OneDrive;
}
