/*
 * Declares creation of the item, group and user request services.
 */
namespace jalridex.mdcs.box;

public interface IBoxRequestsFactory
{
    IBoxItemsRequests CreateBoxItemsRequests();
    IBoxGroupsRequests CreateBoxGroupsRequests();
    IBoxUsersRequests CreateBoxUsersRequests();
}
