// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Reports the validity flag of the BoxLicense entry in the validation data, which the base
    /// constructor guarantees is not null.
    /// </summary>
    internal sealed class BoxSdkStorageLicenseValidator : LicenseStorageTypeValidator, ILicenseStorageTypeValidator
    {
        internal BoxSdkStorageLicenseValidator(LicenseValidationDto licenseValidationDto) : base(
            licenseValidationDto)
        {
        }

        public bool IsValid()
        {
            return LicenseValidationDto.BoxLicense.IsValid;
        }
    }
}
