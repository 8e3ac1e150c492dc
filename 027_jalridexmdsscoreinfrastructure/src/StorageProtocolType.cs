/*
 * Identifies the protocol or SDK used to reach a storage; file and cloud protocols take 0 to 13,
 * container and source hosts 100 to 116.
 */
namespace jalridex.mdss.core.infrastructure;

public enum StorageProtocolType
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

    // Containers
    GitHubSdk = 100,
    DockerHubSdk,
    BitbucketSdk,
    AmazonEcrSdk,
    QuaySdk,
    JFrogContainerSdk,
    JFrogBinarySdk,
    AzureAcrSdk,
    GitLabSourceSdk,
    GitLabContainerSdk,
    SvnSdk,
    AzureDevOpsSourceSdk,
    AzureDevOpsBinarySdk,
    DirectFile,
    NexusBinarySdk,
    GiteaSdk,
    HarborSdk,
    /// <summary>
    /// Auto is 1000, followed by None at 1001 and SefsProtocol at 1002.
    /// </summary>
    Auto = 1000,
    None,
    SefsProtocol,
}
