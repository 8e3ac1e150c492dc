/*
 * Creates a validator for a license validation DTO paired with a storage protocol type.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal interface ILicenseStorageTypeValidationFactory
    {
        ILicenseStorageTypeValidator CreateLicenseStorageTypeValidator(
            LicenseValidationDto licenseValidationDto, StorageProtocolType storageProtocolType);
    }
}
