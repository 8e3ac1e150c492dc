/*
 * Builds a group-membership listing request for the StorageApiRequest base, which receives the
 * retry policy. The SDK returns memberships, which are projected to their users; any failure
 * becomes BoxGroupsRequestException naming the group, and the context records group ID and limit.
 */
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

/// <summary>
/// Lists the users of one group: the first page of the given size, or every member when no limit
/// is given.
/// </summary>
internal sealed class BoxGroupMembersRetriever : StorageApiRequest<IEnumerable<BoxUser>>, IBoxGroupMembersRetriever
{
    private readonly IBoxClient _userClient;
    private readonly string _groupId;
    private readonly int? _limit;

    public BoxGroupMembersRetriever(IBoxClient userClient, string groupId, int? limit, IAsyncPolicy asyncRetryPolicy)
        : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        _groupId = groupId ?? throw new ArgumentNullException(nameof(groupId));
        // A null limit means no cap, and it also switches pagination on in DoAction.
        _limit = limit;
    }

    protected override Func<Context, CancellationToken, Task<IEnumerable<BoxUser>>> DoAction()
    {
        // Offset is fixed at 0 and auto-pagination is on only without a limit, so a limit of 50
        // returns at most one page of 50 users while null returns every member.
        return async (_, _) => (await _userClient.GroupsManager
                .GetAllGroupMembershipsForGroupAsync(_groupId, _limit, offset: 0, autoPaginate: _limit == null)
                .ConfigureAwait(false))
            .Entries.Select(membership => membership.User);
    }

    protected override void HandleException(Exception exception)
    {
        throw new BoxGroupsRequestException($"Unable to retrieve members of group with ID {_groupId}", exception);
    }

    /// <summary>
    /// A null limit prints as empty text in Data.
    /// </summary>
    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxGroupMembersRetriever),
        Data = $"Box group ID: {_groupId}, Limit: {_limit}"
    };
}
