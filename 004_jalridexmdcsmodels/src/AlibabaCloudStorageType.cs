namespace jalridex.mdcs.models;

/// <summary>
/// Object storage (OSS) reached through the Alibaba Cloud SDK.
/// </summary>
public sealed class AlibabaCloudStorageType : StorageType
{
    public override string Name { get; set; } = "Alibaba Cloud";
    public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Object;
    public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.AlibabaCloudSdk;
    public override StorageVendorType VendorType { get; set; } = StorageVendorType.AlibabaCloud;
}
