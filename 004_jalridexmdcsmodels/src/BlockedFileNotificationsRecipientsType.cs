namespace jalridex.mdcs.models;

/// <summary>
/// Who receives blocked-file notifications: all registered users, the file owner, or both.
/// </summary>
public enum BlockedFileNotificationsRecipientsType
{
    AllRegisteredUsers,
    FileOwner,
    FileOwnerAndAllRegisteredUsers
}
