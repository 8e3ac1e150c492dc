/*
 * Same members and values as HitEntrySeverity, kept as a separate type.
 */
namespace jalridex.mdss.core.infrastructure
{
    public enum HitEntrySeverityRest
    {
        Detected,
        Suspicious
    }
}
