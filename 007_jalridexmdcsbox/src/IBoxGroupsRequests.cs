/*
 * Declares a lookup of one Box group's members through an admin client; the result may be null.
 */
using Box.V2.Models;

namespace jalridex.mdcs.box;

public interface IBoxGroupsRequests
{
    Task<IEnumerable<BoxUser>?> GetGroupMembers(IBoxClient adminClient, string boxGroup, int? limit = default,
        CancellationToken cancellationToken = default);
}
