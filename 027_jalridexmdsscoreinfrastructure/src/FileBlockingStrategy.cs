namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Strict is 0 and therefore the default strategy.
/// </summary>
public enum FileBlockingStrategy
{
    Strict,

    Configurable,
    // Names the workflow manager (061) uses.
    MatchingConfiguration = Configurable,
}
