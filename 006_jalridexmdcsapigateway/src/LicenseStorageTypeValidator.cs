/*
 * Base for the per-storage license validators. It holds the shared validation data and throws
 * ArgumentNullException when that data is null, so subclasses read it without checks.
 */
using System;
using JetBrains.Annotations;

// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    internal class LicenseStorageTypeValidator
    {
        protected readonly LicenseValidationDto LicenseValidationDto;

        protected LicenseStorageTypeValidator([NotNull] LicenseValidationDto licenseValidationDto)
        {
            LicenseValidationDto =
                licenseValidationDto ?? throw new ArgumentNullException(nameof(licenseValidationDto));
        }
    }
}
