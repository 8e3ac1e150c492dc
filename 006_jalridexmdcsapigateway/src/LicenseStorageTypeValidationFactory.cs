using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Maps each storage protocol to the validator that checks the license allows that storage type.
/// Every protocol handled elsewhere in the gateway must have an arm here, or callers get an
/// exception.
/// </summary>
internal sealed class LicenseStorageTypeValidationFactory : ILicenseStorageTypeValidationFactory
{
    public ILicenseStorageTypeValidator CreateLicenseStorageTypeValidator(LicenseValidationDto licenseValidationDto, StorageProtocolType storageProtocolType)
    {
        // Any protocol value without an arm, including one added to the enum later, throws
        // ArgumentOutOfRangeException rather than skipping license validation.
        return storageProtocolType switch
               {
                   StorageProtocolType.SMB            => new SmbStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.OneDrive       => new GraphSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.Box            => new BoxSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.AmazonS3       => new AwsSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.AzureBlob      => new AzureBlobSdkStorageLicenseValidator(licenseValidationDto),
                   _                                  => throw new ArgumentOutOfRangeException(nameof(storageProtocolType))
               };
    }
}
