/*
 * Reports whether the Google Cloud license in the shared license validation data is valid, and
 * checks nothing else.
 */
namespace jalridex.mdcs.api.gateway;

internal sealed class GoogleCloudSdkStorageLicenseValidator : LicenseStorageTypeValidator, ILicenseStorageTypeValidator
{
    internal GoogleCloudSdkStorageLicenseValidator(LicenseValidationDto licenseValidationDto)
        : base(licenseValidationDto)
    {
    }

    public bool IsValid()
    {
        return LicenseValidationDto.GoogleCloudLicense.IsValid;
    }
}
