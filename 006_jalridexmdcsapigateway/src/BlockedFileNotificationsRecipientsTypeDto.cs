/*
 * Recipient choices for blocked-file notifications; AllRegisteredUsers is 0 and so the default.
 */
namespace jalridex.mdcs.api.gateway
{
    public enum BlockedFileNotificationsRecipientsTypeDto
    {
        AllRegisteredUsers = 0,
        FileOwner = 1,
        FileOwnerAndAllRegisteredUsers = 2
    }
}
