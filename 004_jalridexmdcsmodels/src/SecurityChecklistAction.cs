/*
 * Security checklist operations: verify, enable, disable, or enable every item at once.
 */
namespace jalridex.mdcs.models;

public enum SecurityChecklistAction
{
    Verify,
    Enable,
    Disable,
    EnableAllItems
}
