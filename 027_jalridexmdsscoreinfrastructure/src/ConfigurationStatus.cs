/*
 * Configuration status with explicit values, where None (0) is the default.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ConfigurationStatus
{
    None = 0,
    Disabled = 1,
    Enabled = 2
}
