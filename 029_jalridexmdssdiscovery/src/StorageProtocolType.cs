/*
 * Members from AlibabaCloudSdk to OracleSdk take implicit values 5 through 13, so inserting one
 * there renumbers those after it; from GitHubSdk on, values are explicit from 100.
 */
namespace jalridex.mdss.discovery;

public enum StorageProtocolType
{
    Smb = 0,
    GraphSdk = 1,
    BoxSdk = 2,
    AwsSdk = 3,
    AzureBlobSdk = 4,
    AlibabaCloudSdk,
    GoogleCloudSdk,
    AzureFilesSdk,
    Sftp,
    Nfs,
    Mft,
    SharepointOnPrem,
    Ftp,
    OracleSdk,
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
