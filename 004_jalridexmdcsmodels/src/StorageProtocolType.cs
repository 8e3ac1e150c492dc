namespace jalridex.mdcs.models;

/// <summary>
/// Protocols or SDKs used to reach each kind of storage.
/// </summary>
public enum StorageProtocolType
{
    Smb,
    GraphSdk,
    BoxSdk,
    AwsSdk,
    AzureBlobSdk,
    AlibabaCloudSdk,
    GoogleCloudSdk,
    AzureFilesSdk
}
