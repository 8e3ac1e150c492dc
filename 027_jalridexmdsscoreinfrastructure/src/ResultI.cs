/*
 * Verdict for a file; Clean and Infected alias Allowed and Blocked.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ResultI
{
    Allowed,
    Blocked,
    Processing,
    Clean = Allowed,
    Infected = Blocked,
}
