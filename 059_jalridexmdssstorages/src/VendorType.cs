/*
 * Enumerates storage vendors in two numbered blocks.
 */
namespace jalridex.mdss.storages;

public enum VendorType
{
    AmazonS3,
    OneDrive,
    Box,
    DellIsilon,
    AzureFiles,
    SmbCompatible,
    S3Compatible,
    AzureBlob,
    AlibabaCloud,
    GoogleCloud,
    Sftp,
    SharePoint,
    Nfs,
    Wasabi,
    OracleCloud,
    NetAppOntap,
    Cubbit,
    Mft,
    SharepointOnPrem,
    Ftp,
    Oracle,
    NfsSisl,
    ScalityRing,

    /// <summary>
    /// The members above take implicit values 0 to 22 (AmazonS3 0, ScalityRing 22); this block
    /// starts at 100 and lines up with ProtocolType's second block, e.g. DirectFile is 113 in both.
    /// </summary>
    GitHub = 100,
    DockerHub = 101,
    Bitbucket = 102,
    AmazonEcr = 103,
    Quay = 104,
    JFrogContainer = 105,
    JFrogBinary = 106,
    AzureAcr = 107,
    GitLabSource = 108,
    GitLabContainer = 109,
    Svn = 110,
    AzureDevOpsSource = 111,
    AzureDevOpsBinary = 112,
    DirectFile = 113,
    NexusBinary = 114,
    Gitea = 115,
    Harbor = 116
}
