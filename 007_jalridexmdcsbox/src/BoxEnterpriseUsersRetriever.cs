/*
 * Wraps one Box enterprise users query as a storage API request that is given a retry policy. The
 * constructor stores the client, filter, page limit and paging flag. DoAction returns the delegate
 * that calls the Box users manager, and failures are rethrown as BoxUsersRequestException.
 * GetContext describes the call with the same three settings.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

internal sealed class BoxEnterpriseUsersRetriever : StorageApiRequest<IEnumerable<BoxUser>>,
    IBoxEnterpriseUsersRetriever
{
    private readonly IBoxClient _userClient;
    private readonly string? _filter;
    private readonly uint _limit;
    private readonly bool _autoPaginate;

    public BoxEnterpriseUsersRetriever(IBoxClient userClient, bool autoPaginate, uint limit, IAsyncPolicy asyncRetryPolicy,
        string? filter = null) : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        _filter = filter;
        _autoPaginate = autoPaginate;
        _limit = limit;
    }

    protected override Func<Context, CancellationToken, Task<IEnumerable<BoxUser>>> DoAction()
    {
        // Both lambda parameters, the Polly context and the token, are discarded, and the query
        // always starts at offset 0. With autoPaginate true the SDK keeps fetching pages of size
        // _limit.
        return async (_, _) =>
        {
            var entries = await _userClient
                .UsersManager
                .GetEnterpriseUsersAsync(_filter, offset: 0, limit: _limit, fields: null,
                    userType: null, externalAppUserId: null, autoPaginate: _autoPaginate)
                .ConfigureAwait(continueOnCapturedContext: false);

            return entries.Entries;
        };
    }

    protected override void HandleException(Exception exception)
    {
        // The original exception is kept as the inner exception.
        throw new BoxUsersRequestException($"Unable to retrieve users for filter {_filter}", exception);
    }

    protected override RequestContext GetContext()
    {
        return new RequestContext { OperationKey = nameof(BoxEnterpriseUsersRetriever), Data = $"Users filter: {_filter}, " + $"Limit: {_limit}, " + $"AutoPaginate: {_autoPaginate}" };
    }
}
