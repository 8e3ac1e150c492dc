/*
 * Fetches one Box user's information by ID as a storage API request that is given a retry policy.
 * The delegate from DoAction calls GetUserInformationAsync, and failures are rethrown as
 * BoxUsersRequestException.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using Polly;

namespace jalridex.mdcs.box;

internal sealed class BoxUserInformationRetriever : StorageApiRequest<BoxUser>, IBoxUserRetriever
{
    private readonly IBoxClient _userClient;
    private readonly string _userId;

    public BoxUserInformationRetriever(IBoxClient userClient, string userId, IAsyncPolicy asyncRetryPolicy) : base(asyncRetryPolicy)
    {
        _userClient = userClient ?? throw new ArgumentNullException(nameof(userClient));
        // A null ID fails here at construction instead of later, when the request runs.
        _userId = userId ?? throw new ArgumentNullException(nameof(userId));
    }

    protected override Func<Context, CancellationToken, Task<BoxUser>> DoAction()
    {
        return async (_, _) =>
            await _userClient
                .UsersManager
                .GetUserInformationAsync(_userId)
                .ConfigureAwait(continueOnCapturedContext: false);
    }

    protected override void HandleException(Exception exception)
    {
        // The message carries the user ID, and the original exception is kept as the inner
        // exception.
        throw new BoxUsersRequestException($"Unable to user information for user ID {_userId}", exception);
    }

    protected override RequestContext GetContext()
    {
        return new RequestContext { OperationKey = nameof(BoxCurrentUserRetriever), Data = $"User ID: {_userId}" };
    }
}
