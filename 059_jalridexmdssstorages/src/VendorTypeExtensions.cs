/*
 * Classifies vendors into compatibility families by membership in fixed arrays, using a linear
 * Contains scan. NetAppOntap sits in both the NFS and SMB arrays, so both of those checks return
 * true for it. GoogleCloud is the only vendor flagged for globally unique bucket names.
 */
namespace jalridex.mdss.storages;

public static class VendorTypeExtensions
{
    /// <summary>
    /// Example: IsAwsOrS3Compatible(VendorType.Wasabi) is true, while VendorType.AzureBlob is in no
    /// array, so all three family checks return false for it.
    /// </summary>
    private static readonly VendorType[] S3CompatibleVendors =
    [
        VendorType.AmazonS3,
        VendorType.S3Compatible,
        VendorType.Wasabi,
        VendorType.OracleCloud,
        VendorType.Cubbit,
        VendorType.ScalityRing
    ];

    private static readonly VendorType[] NfsCompatibleVendors =
    [
        VendorType.Nfs,
        VendorType.NfsSisl,
        VendorType.NetAppOntap
    ];

    private static readonly VendorType[] SmbCompatibleVendors =
    [
        VendorType.SmbCompatible,
        VendorType.DellIsilon,
        VendorType.NetAppOntap
    ];

    public static bool IsAwsOrS3Compatible(this VendorType vendorType) =>
        S3CompatibleVendors.Contains(vendorType);

    public static bool IsNfsOrCompatible(this VendorType vendorType) =>
        NfsCompatibleVendors.Contains(vendorType);

    public static bool IsSmbOrCompatible(this VendorType vendorType) =>
        SmbCompatibleVendors.Contains(vendorType);

    public static bool HasGloballyUniqueBucketName(this VendorType vendorType) =>
        vendorType == VendorType.GoogleCloud;
}
