/*
 * Builds a Box group listing request for the StorageApiRequest base, which receives the retry
 * policy. It supplies the SDK call, turns every failure into BoxGroupsRequestException naming the
 * filter, and labels the operation with the filter in its context.
 */
using Box.V2.Models;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

/// <summary>
/// Lists every enterprise group whose name starts with the filter, all pages.
/// </summary>
internal sealed class BoxAllGroupsRetriever : StorageApiRequest<IEnumerable<BoxGroup>>, IBoxAllGroupsRetriever
{
    private readonly IBoxClient _userClient;
    private readonly string _filter;

    public BoxAllGroupsRetriever(IBoxClient userClient, string filter, IAsyncPolicy asyncRetryPolicy) : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        // The filter is not null-checked; it goes to the SDK as the filter term exactly as given.
        _filter = filter;
    }

    protected override Func<Context, CancellationToken, Task<IEnumerable<BoxGroup>>> DoAction()
    {
        // With autoPaginate the SDK fetches all pages before returning, so the whole group list is
        // held in memory at once.
        return async (_, _) => (await _userClient.GroupsManager
            .GetAllGroupsAsync(autoPaginate: true, filterTerm: _filter)
            .ConfigureAwait(false)).Entries;
    }

    protected override void HandleException(Exception exception)
    {
        // The original exception is kept as the inner exception.
        throw new BoxGroupsRequestException($"Unable to retrieve groups for filter {_filter}", exception);
    }

    protected override RequestContext GetContext() => new()
    {
        OperationKey = nameof(BoxAllGroupsRetriever),
        Data = $"Groups filter: {_filter}"
    };
}
