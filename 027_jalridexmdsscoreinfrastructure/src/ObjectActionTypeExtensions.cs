/*
 * Tells whether an object action type is one of eight sanitized variants: allowed or blocked, each
 * copied, deleted, kept or moved.
 */
namespace jalridex.mdss.core.infrastructure;

public static class ObjectActionTypeExtensions
{
    private static readonly List<ObjectActionType> sanitizedTypes =
    [
        ObjectActionType.AllowedSanitizedCopied,
        ObjectActionType.AllowedSanitizedDeleted,
        ObjectActionType.AllowedSanitizedKept,
        ObjectActionType.AllowedSanitizedMoved,
        ObjectActionType.BlockedSanitizedCopied,
        ObjectActionType.BlockedSanitizedDeleted,
        ObjectActionType.BlockedSanitizedKept,
        ObjectActionType.BlockedSanitizedMoved,
    ];

    /// <summary>
    /// Does a linear list search. Any value not listed returns false.
    /// </summary>
    public static bool IsSanitizedType(this ObjectActionType objectActionType)
    {
        return sanitizedTypes.Contains(objectActionType);
    }
}
