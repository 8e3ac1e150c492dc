/*
 * Lists the ways a OneDrive filter can select items: by user, by group or by ids.
 */
namespace jalridex.mdcs.api.gateway
{
    public enum OneDriveFilterType
    {
        ByUser,
        ByGroup,
        ByIds
    }
}
