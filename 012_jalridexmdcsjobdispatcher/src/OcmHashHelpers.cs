/*
 * Maps each VPackConfigType to its own configuration-hash property on an OcmInformation record,
 * with one method to read the stored hash and one to overwrite it. Callers can then compare and
 * record hashes per configuration type without writing their own switch. Both methods handle the
 * same eight enum members. Both throw InvalidEnumArgumentException for any other value, including
 * integers cast to the enum.
 */
using System.ComponentModel;
using jalridex.mdss.database.common;
using jalridex.mdss.ocm;

namespace jalridex.mdcs.job.dispatcher;

internal static class OcmHashHelpers
{
    /// <summary>
    /// Returns the stored hash as is, so callers must handle null when no hash has been recorded
    /// for that type.
    /// </summary>
    internal static string? GetStoredHash(OcmInformation ocmInformation, VPackConfigType configType)
    {
        return configType switch
        {
            VPackConfigType.ScanConfig => ocmInformation.ScanConfigurationHash,
            VPackConfigType.StorageConfig => ocmInformation.StorageConfigurationHash,
            VPackConfigType.SmtpConfig => ocmInformation.SmtpConfigurationHash,
            VPackConfigType.NotificationConfig => ocmInformation.NotificationConfigurationHash,
            VPackConfigType.RetentionConfig => ocmInformation.RetentionConfigurationHash,
            VPackConfigType.ExternalLoggerConfig => ocmInformation.ExternalLoggerConfigurationHash,
            VPackConfigType.UserConfig => ocmInformation.UserConfigurationHash,
            VPackConfigType.LicenseConfig => ocmInformation.LicenseConfigurationHash,
            _ => throw new InvalidEnumArgumentException(nameof(configType), (int)configType, typeof(VPackConfigType))
        };
    }

    /// <summary>
    /// Only changes the passed record in memory; saving it is left to the caller.
    /// </summary>
    internal static void UpdateStoredHash(OcmInformation ocmInformation, VPackConfigType configType, string hash)
    {
        // Keep this switch in step with GetStoredHash: a member added to only one of them works in
        // that method and throws in the other.
        switch (configType)
        {
            case VPackConfigType.ScanConfig:
                ocmInformation.ScanConfigurationHash = hash;
                break;
            case VPackConfigType.StorageConfig:
                ocmInformation.StorageConfigurationHash = hash;
                break;
            case VPackConfigType.SmtpConfig:
                ocmInformation.SmtpConfigurationHash = hash;
                break;
            case VPackConfigType.NotificationConfig:
                ocmInformation.NotificationConfigurationHash = hash;
                break;
            case VPackConfigType.RetentionConfig:
                ocmInformation.RetentionConfigurationHash = hash;
                break;
            case VPackConfigType.ExternalLoggerConfig:
                ocmInformation.ExternalLoggerConfigurationHash = hash;
                break;
            case VPackConfigType.UserConfig:
                ocmInformation.UserConfigurationHash = hash;
                break;
            case VPackConfigType.LicenseConfig:
                ocmInformation.LicenseConfigurationHash = hash;
                break;
            // Reached for values outside the eight handled members; the exception carries the
            // numeric value that was passed in.
            default:
                throw new InvalidEnumArgumentException(nameof(configType), (int)configType, typeof(VPackConfigType));
        }
    }
}
