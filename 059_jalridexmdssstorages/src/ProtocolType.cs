/*
 * Enumerates storage protocols in two numbered blocks.
 */
namespace jalridex.mdss.storages;

public enum ProtocolType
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

    /// <summary>
    /// The members above take implicit values 0 to 13 (Smb 0, OracleSdk 13); this block starts
    /// explicitly at 100, so inserting a member above shifts only the first block.
    /// </summary>
    GitHubSdk = 100,
    DockerHubSdk = 101,
    BitbucketSdk = 102,
    AmazonEcrSdk = 103,
    QuaySdk = 104,
    JFrogContainerSdk = 105,
    JFrogBinarySdk = 106,
    AzureAcrSdk = 107,
    GitLabSourceSdk = 108,
    GitLabContainerSdk = 109,
    SvnSdk = 110,
    AzureDevOpsSourceSdk = 111,
    AzureDevOpsBinarySdk = 112,
    DirectFile = 113,
    NexusBinarySdk = 114,
    GiteaSdk = 115,
    HarborSdk = 116
}
