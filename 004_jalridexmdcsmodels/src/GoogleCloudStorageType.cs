namespace jalridex.mdcs.models;

/// <summary>
/// Object storage reached through the Google Cloud Storage SDK.
/// </summary>
public sealed class GoogleCloudStorageType : StorageType
{
    public override string Name { get; set; } = "Google Cloud";
    public override StorageCategoryType CategoryType { get; set; } = StorageCategoryType.Object;
    public override StorageProtocolType ProtocolType { get; set; } = StorageProtocolType.GoogleCloudSdk;
    public override StorageVendorType VendorType { get; set; } = StorageVendorType.GoogleCloud;
}
