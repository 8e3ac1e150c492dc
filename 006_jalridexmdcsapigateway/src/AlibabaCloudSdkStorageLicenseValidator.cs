/*
 * Reports whether the Alibaba Cloud license in the shared license validation data is valid, and
 * checks nothing else.
 */
namespace jalridex.mdcs.api.gateway;

internal sealed class AlibabaCloudSdkStorageLicenseValidator : LicenseStorageTypeValidator, ILicenseStorageTypeValidator
{
    internal AlibabaCloudSdkStorageLicenseValidator(LicenseValidationDto licenseValidationDto)
        : base(licenseValidationDto)
    {
    }

    public bool IsValid()
    {
        return LicenseValidationDto.AlibabaCloudLicense.IsValid;
    }
}
