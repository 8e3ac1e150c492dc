/*
 * Mirrors StorageProtocolType values 0 to 13 by position, so numeric casts between them agree.
 */
namespace jalridex.mdss.core.infrastructure;

public enum StorageProtocolTypeDto
{
    Smb,
    GraphSdk,
    BoxSdk,
    AwsSdk,
    AzureBlobSdk,
    AlibabaCloudSdk,
    GoogleCloudSdk,
    AzureFilesSdk,
    Sftp,
    Nfs,
    Mft,
    SharepointOnPrem,
    Ftp,
    OracleSdk,
}
