/*
 * Declares the user lookups: filtered, enterprise-wide, by ID, by name and ID, the current user,
 * and a membership check through an admin client.
 */
using Box.V2.Models;

namespace jalridex.mdcs.box;

public interface IBoxUsersRequests
{
    /// <summary>
    /// These parameter names differ from the implementation's filter and limit. Named arguments
    /// bind to the names of the type the call goes through.
    /// </summary>
    Task<IEnumerable<BoxUser>> RetrieveFilteredBoxUsers(IBoxClient boxClient,
        string? userNameFilter = null, uint maxUsers = 100, CancellationToken cancellation = default);

    Task<IEnumerable<BoxUser>> GetFilteredEnterpriseUsers(
        IBoxClient boxClient, string filter, uint limit = 100, CancellationToken cancellation = default);

    Task<IEnumerable<BoxUser>> RetrieveBoxUsers(IBoxClient boxClient, uint limit = 100,
        bool autoPaginate = true, CancellationToken cancellation = default);

    Task<BoxUser> GetBoxUserById(IBoxClient boxClient, string userId, CancellationToken cancellation = default);

    Task<IEnumerable<BoxUser>> GetFilteredBoxUsersByUserNameAndId(IBoxClient boxClient, string? name, string? userId, CancellationToken cancellationToken = default);

    Task<BoxUser> GetCurrentBoxUser(IBoxClient boxClient, CancellationToken cancellation = default);

    Task CheckUserMember(IBoxClient adminClient, IBoxItemsRequests boxItemRequests, string userId,
        CancellationToken cancellationToken = default);
}
