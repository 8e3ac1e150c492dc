/*
 * Result of post-processing an object; Clean aliases Allowed, and Moved is 3.
 */
namespace jalridex.mdss.core.infrastructure;

public enum PostProcessedObjectStatus
{
    Allowed,
    Blocked,
    NotScanned,
    Clean = Allowed,
    Moved = 3,
}
