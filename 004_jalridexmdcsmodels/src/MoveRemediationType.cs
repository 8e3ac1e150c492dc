/*
 * Which files a move remediation applies to: blocked, sanitized or allowed.
 */
namespace jalridex.mdcs.models;

public enum MoveRemediationType
{
    Blocked,
    Sanitized,
    Allowed
}
