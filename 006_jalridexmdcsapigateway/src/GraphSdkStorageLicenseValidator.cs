// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Answers from the OneDriveLicense entry of the validation data held by the base class, which
    /// rejected a null object at construction.
    /// </summary>
    internal sealed class GraphSdkStorageLicenseValidator : LicenseStorageTypeValidator, ILicenseStorageTypeValidator
    {
        internal GraphSdkStorageLicenseValidator(LicenseValidationDto licenseValidationDto) : base(
            licenseValidationDto)
        {
        }

        public bool IsValid()
        {
            return LicenseValidationDto.OneDriveLicense.IsValid;
        }
    }
}
