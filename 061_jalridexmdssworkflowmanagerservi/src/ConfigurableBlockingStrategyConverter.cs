/*
 * Copies the two blocking flags between ConfigurableBlockingStrategyDto and
 * ConfigurableBlockingStrategy in either direction, always into a new object.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal static class ConfigurableBlockingStrategyConverter
{
    /// <summary>
    /// The argument is read without a null check, so callers must pass a non-null strategy.
    /// </summary>
    public static ConfigurableBlockingStrategy Convert(this ConfigurableBlockingStrategyDto strategy)
    {
        return new ConfigurableBlockingStrategy
        {
            ShouldTreatFilesWithSensitiveDataAsBlocked = strategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
            ShouldTreatFilesWithVulnerabilitiesAsBlocked = strategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked
        };
    }

    /// <summary>
    /// This mirrors Convert, so a round trip leaves both flags unchanged.
    /// </summary>
    public static ConfigurableBlockingStrategyDto ConvertToDto(this ConfigurableBlockingStrategy strategy)
    {
        return new ConfigurableBlockingStrategyDto
        {
            ShouldTreatFilesWithSensitiveDataAsBlocked = strategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
            ShouldTreatFilesWithVulnerabilitiesAsBlocked = strategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked,
        };
    }
}
