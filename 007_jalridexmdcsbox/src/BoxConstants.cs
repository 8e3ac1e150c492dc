/*
 * Shared constants for the Box storage code: request limits, a status string, error codes, the
 * root folder ID and the item type for files.
 */
namespace jalridex.mdcs.box;

public static class BoxConstants
{
    // ReSharper disable once MemberCanBePrivate.Global
    internal const int DefaultRequestLimit = 100;
    internal const int MaxOffsetValue = 300000;

    internal const string ActiveStatus = "active";
    internal const int SmallFileMaxSizeInBytes = 20000000;

    /// <summary>
    /// CheckUserMember passes this ID to GetBoxItemById to read a user's root folder.
    /// </summary>
    public const string RootFolderId = "0";
    public const int TestStorageUserLimit = 5;
    public const string AccessDeniedError = "access_denied";
    public const string PasswordResetRequiredError = "password_reset_required";

    public const string BoxItemFileType = "file";
}
