/*
 * Mirrors the first twenty-three StorageVendorType members in the same order, so values 0 to 22
 * agree between the two types.
 */
namespace jalridex.mdss.core.infrastructure;

public enum StorageVendorTypeDto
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
    ScalityRing
}
