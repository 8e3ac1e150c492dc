// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Reports the validity flag of the AmazonS3License entry held by the base class, whose
    /// constructor has already rejected a null validation object.
    /// </summary>
    internal sealed class AwsSdkStorageLicenseValidator : LicenseStorageTypeValidator, ILicenseStorageTypeValidator
    {
        internal AwsSdkStorageLicenseValidator(LicenseValidationDto licenseValidationDto) : base(
            licenseValidationDto)
        {
        }

        public bool IsValid()
        {
            return LicenseValidationDto.AmazonS3License.IsValid;
        }
    }
}
