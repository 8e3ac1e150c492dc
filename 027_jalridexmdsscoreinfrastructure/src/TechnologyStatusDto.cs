namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Unknown is 0, so an unset status reads as Unknown, not Disabled.
/// </summary>
public enum TechnologyStatusDto
{
    Unknown, Disabled, Enabled, Available, NotSupported,
    // Names the workflow manager (061) uses.
    ENABLED = Enabled, Installed = Enabled, Obsolete = 10, EnabledWithOverrides,
}
