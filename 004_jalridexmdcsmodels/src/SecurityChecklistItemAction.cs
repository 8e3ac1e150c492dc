/*
 * Results of a checklist item change: enabled, disabled, or the item was not found.
 */
namespace jalridex.mdcs.models;

public enum SecurityChecklistItemAction
{
    Enable,
    Disable,
    ItemNotFound
}
