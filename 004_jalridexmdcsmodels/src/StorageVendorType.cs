namespace jalridex.mdcs.models;

/// <summary>
/// Supported storage vendors, plus the SMB-compatible and S3-compatible storage families.
/// </summary>
public enum StorageVendorType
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
}
