/*
 * Picks the license validator for a storage protocol and gives it the license validation data. A
 * new validator is built on each call from the DTO passed in, and the factory keeps no state of
 * its own.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class LicenseStorageTypeValidationFactory : ILicenseStorageTypeValidationFactory
{
    public ILicenseStorageTypeValidator CreateLicenseStorageTypeValidator(LicenseValidationDto licenseValidationDto, StorageProtocolType storageProtocolType)
    {
        // Seven protocol values have an arm. Any other value throws ArgumentOutOfRangeException
        // naming storageProtocolType, so a protocol that needs license validation must get an arm
        // here.
        return storageProtocolType switch
               {
                   StorageProtocolType.Smb            => new SmbStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.GraphSdk       => new GraphSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.BoxSdk         => new BoxSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.AwsSdk         => new AwsSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.AzureBlobSdk   => new AzureBlobSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.AlibabaCloudSdk => new AlibabaCloudSdkStorageLicenseValidator(licenseValidationDto),
                   StorageProtocolType.GoogleCloudSdk => new GoogleCloudSdkStorageLicenseValidator(licenseValidationDto),
                   _                                  => throw new ArgumentOutOfRangeException(nameof(storageProtocolType))
               };
    }
}
