/*
 * Declares builders for one group's members, with an optional limit, or for all groups matching a
 * filter.
 */
namespace jalridex.mdcs.box;

public interface IBoxGroupsRequestsFactory
{
    IBoxGroupMembersRetriever GetGroupMembers(IBoxClient userClient, string groupId, int? limit = default);

    IBoxAllGroupsRetriever GetAllGroups(IBoxClient userClient, string filter);

}
