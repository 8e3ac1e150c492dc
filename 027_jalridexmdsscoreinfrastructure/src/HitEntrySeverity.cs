/*
 * Severity of a hit entry; Detected is the zero default.
 */
namespace jalridex.mdss.core.infrastructure
{
    public enum HitEntrySeverity
    {
        Detected,
        Suspicious
    }
}
