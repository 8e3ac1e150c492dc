/*
 * Default type description for Azure Blob storage, placing it in the object category with the
 * Azure Blob SDK protocol and vendor.
 */
namespace jalridex.mdcs.models;

public sealed class AzureBlobStorageType : StorageType
{
	public override string Name { get; set; } = "Azure Blob";
	public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Object;
	public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.AzureBlobSdk;
	public override StorageVendorType VendorType { get; set; } = StorageVendorType.AzureBlob;
}
