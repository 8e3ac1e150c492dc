// ReSharper disable once CheckNamespace

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Unlike the other storage validators, its constructor is public. Validity comes from the
    /// SmbLicense entry of the data the base holds.
    /// </summary>
    internal sealed class SmbStorageLicenseValidator : LicenseStorageTypeValidator, ILicenseStorageTypeValidator
    {
        public SmbStorageLicenseValidator(LicenseValidationDto licenseValidationDto) : base(
            licenseValidationDto)
        {
        }
        public bool IsValid()
        {
            return LicenseValidationDto.SmbLicense.IsValid;
        }
    }
}
