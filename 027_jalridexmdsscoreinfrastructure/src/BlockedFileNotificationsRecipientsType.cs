/*
 * Declares two enums with the same three recipient choices in matching order, so their numeric
 * values line up.
 */
namespace jalridex.mdss.core.infrastructure;

public enum BlockedFileNotificationsRecipientsTypeDto
{
    AllRegisteredUsers,
    FileOwner,
    FileOwnerAndAllRegisteredUsers
}

public enum BlockedFileNotificationsRecipientsType
{
    AllRegisteredUsers,
    FileOwner,
    FileOwnerAndAllRegisteredUsers
}
