using Box.V2.Models;

namespace jalridex.mdcs.box;

/// <summary>
/// Group lookups by group name: the name is resolved to a group, whose members are then listed.
/// </summary>
internal sealed class BoxGroupsRequests : IBoxGroupsRequests
{
    private readonly IBoxGroupsRequestsFactory _boxGroupsRequestsFactory;

    internal BoxGroupsRequests(IBoxGroupsRequestsFactory boxGroupsRequestsFactory)
    {
        _boxGroupsRequestsFactory = boxGroupsRequestsFactory ?? throw new ArgumentNullException(nameof(boxGroupsRequestsFactory));
    }

    public async Task<IEnumerable<BoxUser>?> GetGroupMembers(IBoxClient adminClient, string boxGroup, int? limit = default,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The search matches name prefixes, so only an exact name counts as the group.
        var groups = await _boxGroupsRequestsFactory.GetAllGroups(adminClient, boxGroup).Execute(cancellationToken)
            .ConfigureAwait(false);
        var group = groups.FirstOrDefault(o => string.Equals(o.Name, boxGroup))
                    ?? throw new BoxGroupNotFoundException($"Failed to find group {boxGroup}");

        return await _boxGroupsRequestsFactory.GetGroupMembers(adminClient, group.Id, limit).Execute(cancellationToken)
            .ConfigureAwait(false);
    }
}
