// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Reports the validity flag of the AzureBlobLicense entry in the validation data, which the
    /// base constructor guarantees is not null.
    /// </summary>
    internal sealed class AzureBlobSdkStorageLicenseValidator : LicenseStorageTypeValidator, ILicenseStorageTypeValidator
    {
        internal AzureBlobSdkStorageLicenseValidator(LicenseValidationDto licenseValidationDto) : base(
            licenseValidationDto)
        {
        }
        public bool IsValid()
        {
            return LicenseValidationDto.AzureBlobLicense.IsValid;
        }
    }
}
