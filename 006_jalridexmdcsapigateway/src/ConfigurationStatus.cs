/*
 * Tri-state configuration flag where None (0) is the default value.
 */
namespace jalridex.mdcs.api.gateway
{
    public enum ConfigurationStatus
    {
        None = 0,
        Disabled = 1,
        Enabled = 2
    }
}
