namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Unknown is 0, so an unset status reads as Unknown, not Disabled.
/// </summary>
public enum TechnologyStatusDto
{
    Unknown, Disabled, Enabled, NotSupported = 4,
    // Names the workflow manager (061) and the scanning library (020: a technology the rule turns on) use.
    ENABLED = Enabled, Installed = Enabled, Available = Enabled, Obsolete = 10, EnabledWithOverrides,
}
