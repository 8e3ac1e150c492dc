/*
 * Stage applied to an object; the aliases share the three base values.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ObjectAction
{
    Discover, Scan, Remediation,
    None = Discover,
    Remediate = Remediation,
    Scanned = Scan,
}
