namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// types of supported storage repositories
/// redis stream: sourceRepositoryType / targetRepositoryType
/// </summary>
public enum StorageVendorType
{
    /// <summary>
    /// Values below 100 do not line up with StorageProtocolType: 0 is AmazonS3 here but Smb there.
    /// </summary>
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
    /// <summary>
    /// ScalityRing is 22; new vendors go below 100 and into StorageVendorTypeDto with the same
    /// value.
    /// </summary>
    ScalityRing,

    // Containers
    GitHub = 100,
    DockerHub,
    Bitbucket,
    AmazonEcr,
    Quay,
    JFrogContainer,
    JFrogBinary,
    AzureAcr,
    GitLabSource,
    GitLabContainer,
    Svn,
    AzureDevOpsSource,
    AzureDevOpsBinary,
    DirectFile,
    NexusBinary,
    Gitea,
    Harbor,
    // Names the workflow manager (061) uses.
    SharepointOnline = SharePoint, Onedrive = OneDrive, SharepointOnline_Ondemand = SharepointOnPrem, AZURE_BLOB_STORAGE = AzureBlob,
    // Names the job dispatcher (012) uses.
    MicrosoftGraph = SharePoint,
}
