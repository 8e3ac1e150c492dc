/*
 * Severity of a scan hit: detected outright, or only suspicious.
 */
namespace jalridex.mdcs.models;

public enum HitEntrySeverity
{
    Detected,
    Suspicious
}
