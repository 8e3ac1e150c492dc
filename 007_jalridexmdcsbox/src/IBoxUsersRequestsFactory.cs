/*
 * Declares builders for user requests: enterprise users with a limit, paging and an optional
 * filter, the current user, or one user by ID.
 */
using Box.V2.Models;

namespace jalridex.mdcs.box;

public interface IBoxUsersRequestsFactory
{
    IBoxEnterpriseUsersRetriever RetrieveEnterpriseUsers(IBoxClient userClient, uint limit, bool autoPaginate,
        string? filter = null);

    IBoxCurrentUserRetriever RetrieveCurrentUser(IBoxClient userClient);

    IBoxUserRetriever RetrieveUserById(IBoxClient userClient, string userId);
}
