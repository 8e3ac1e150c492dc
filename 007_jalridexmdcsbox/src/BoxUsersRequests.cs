/*
 * Answers user lookups against Box by building single requests through IBoxUsersRequestsFactory
 * and running each with Execute and the caller's token. RetrieveFilteredBoxUsers checks the
 * current user first and queries enterprise users only when neither that user's name nor login
 * equals the filter. GetFilteredBoxUsersByUserNameAndId builds on it. CheckUserMember uses
 * IBoxClientFactory to act as a given user and reads that user's root folder. Every public method
 * checks the token before sending any request.
 */
using Box.V2.Models;
using jalridex.mdcs.common;

namespace jalridex.mdcs.box;

internal sealed class BoxUsersRequests : IBoxUsersRequests
{
    private readonly IBoxUsersRequestsFactory _boxUsersRequestsFactory;
    private readonly IBoxClientFactory _boxClientFactory;

    public BoxUsersRequests(IBoxUsersRequestsFactory boxUsersRequestsFactory, IBoxClientFactory boxClientFactory)
    {
        _boxUsersRequestsFactory = boxUsersRequestsFactory ?? throw new ArgumentNullException(nameof(boxUsersRequestsFactory));
        _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
    }

    public async Task<IEnumerable<BoxUser>> RetrieveFilteredBoxUsers(IBoxClient boxClient,
        string? filter = null, uint limit = 100, CancellationToken cancellation = default)
    {
        cancellation.ThrowIfCancellationRequested();

        var currentBoxUser = await GetCurrentBoxUser(boxClient, cancellation).ConfigureAwait(continueOnCapturedContext: false);

        // An exact, case-sensitive match on Name or Login returns a one-item list, so a filter
        // equal to the current user's login sends no enterprise query. A null filter matches only
        // a null Name or Login.
        if (string.Equals(currentBoxUser.Name, filter) || string.Equals(currentBoxUser.Login, filter))
        {
            return new List<BoxUser> { currentBoxUser };
        }

        // Otherwise the enterprise users are queried with autoPaginate set, so all matching pages
        // are collected.
        return await GetFilteredEnterpriseUsers(boxClient, filter, limit, cancellation)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<IEnumerable<BoxUser>> GetFilteredEnterpriseUsers(
        IBoxClient boxClient, string filter, uint limit = 100, CancellationToken cancellation = default)
    {
        cancellation.ThrowIfCancellationRequested();

        return await _boxUsersRequestsFactory.RetrieveEnterpriseUsers(boxClient, limit, autoPaginate: true, filter)
                        .Execute(cancellation).ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<IEnumerable<BoxUser>> RetrieveBoxUsers(IBoxClient boxClient, uint limit = 100,
        bool autoPaginate = true, CancellationToken cancellation = default)
    {
        cancellation.ThrowIfCancellationRequested();

        var currentBoxUser = await GetCurrentBoxUser(boxClient, cancellation)
                                .ConfigureAwait(continueOnCapturedContext: false);

        // The current user comes first, followed by the enterprise users in the order they are
        // returned. Nothing here removes duplicates.
        var usersList = new List<BoxUser> { currentBoxUser };

        var entriesToAdd = await _boxUsersRequestsFactory.RetrieveEnterpriseUsers(boxClient, limit, autoPaginate)
                            .Execute(cancellation).ConfigureAwait(continueOnCapturedContext: false);

        usersList.AddRange(entriesToAdd);

        return usersList;
    }

    public async Task<BoxUser> GetCurrentBoxUser(IBoxClient boxClient, CancellationToken cancellation = default)
    {
        cancellation.ThrowIfCancellationRequested();

        return await _boxUsersRequestsFactory.RetrieveCurrentUser(boxClient).Execute(cancellation)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<BoxUser> GetBoxUserById(IBoxClient boxClient, string userId, CancellationToken cancellation = default)
    {
        cancellation.ThrowIfCancellationRequested();

        return await _boxUsersRequestsFactory.RetrieveUserById(boxClient, userId).Execute(cancellation)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<IEnumerable<BoxUser>> GetFilteredBoxUsersByUserNameAndId(IBoxClient boxClient,
        string? name, string? userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var users = (await RetrieveFilteredBoxUsers(boxClient, name, cancellation: cancellationToken)
                        .ConfigureAwait(continueOnCapturedContext: false))
                        .ToList();

        // An empty result throws before any ID filtering. An ID that matches none of the found
        // users gives an empty sequence, not an exception.
        if (!users.Any())
        {
            throw new BoxUserNotFoundException($"Failed to find user {name}");
        }

        // The ID filter is deferred: the Where runs only when the caller enumerates the result.
        return string.IsNullOrWhiteSpace(userId)
            ? users
            : users.Where(o => string.Equals(o.Id, userId));
    }

    public async Task CheckUserMember(IBoxClient adminClient, IBoxItemsRequests boxItemRequests, string userId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only BoxUserActionNeededException is caught and logged. Any other failure from creating
        // the user client or reading the folder reaches the caller.
        try
        {
            var userClient = await _boxClientFactory.CreateUserClient(userId, adminClient, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            // The returned item is discarded, because the call only checks that the user client
            // can read the root folder.
            await boxItemRequests.GetBoxItemById(userClient, BoxConstants.RootFolderId, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (BoxUserActionNeededException ex)
        {
            ServiceLogger.LogError(LoggerName.NotifyStorageError, ex.Message);
        }
    }
}
