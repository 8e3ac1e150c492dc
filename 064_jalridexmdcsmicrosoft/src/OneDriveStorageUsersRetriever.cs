/*
 * Retrieves the users of one OneDrive storage and maps them to StorageUser records. Without a
 * configured group, it delegates to the users factory's search, capped at
 * StorageUserRetrieverOptions.MaxUsersRetrieved. With a group, it first finds the group, then
 * loads every member and filters them locally. Graph failures are logged and rethrown as
 * UnableToRetrieveUsersFromStorageException.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;
using Microsoft.Graph.Models;
using User = Microsoft.Graph.Models.User;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Lists storage users for a OneDrive storage: the members of its group when it has one, else the
/// tenant's users, matched by the start of their display or principal name.
/// </summary>
public sealed class OneDriveStorageUsersRetriever : IStorageUsersRetriever
{
    private readonly IUsersRequestsFactory _usersRequestsFactory;
    private readonly IGroupsRequestsFactory _groupsRequestsFactory;
    private readonly OneDriveStorage _storage;

    public OneDriveStorageUsersRetriever(IUsersRequestsFactory usersRequestsFactory, IGroupsRequestsFactory groupsRequestsFactory, OneDriveStorage storage)
    {
        _usersRequestsFactory = usersRequestsFactory ?? throw new ArgumentNullException(nameof(usersRequestsFactory));
        _groupsRequestsFactory = groupsRequestsFactory ?? throw new ArgumentNullException(nameof(groupsRequestsFactory));
        _storage = storage ?? throw new ArgumentNullException(nameof(storage));
    }

    public async Task<IEnumerable<StorageUser>> RetrieveStorageUsers(string filter, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // A group setting that is only whitespace counts as no group, so the tenant-wide
            // search is used.
            var users = string.IsNullOrWhiteSpace(_storage.Source.Group)
                ? await _usersRequestsFactory.SearchUsers(_storage.StorageCredentials, filter, StorageUserRetrieverOptions.MaxUsersRetrieved)
                    .Execute(cancellationToken).ConfigureAwait(false)
                : await GetGroupMembers(filter, cancellationToken).ConfigureAwait(false);
            // ToList materializes the projection inside the try, so the lazy group-member filter
            // runs here rather than later at the caller.
            return users.Select(u => new StorageUser { Id = u.Id, FullName = u.DisplayName, UserName = u.UserPrincipalName, Email = u.Mail }).ToList();
        }
        catch (MicrosoftGraphStorageException e)
        {
            ServiceLogger.LogException(LoggerName.Default, $"Failed to retrieve users from OneDrive storage ({_storage.Name})", e);
            // The new exception carries no inner exception, so the Graph error appears only in the
            // log.
            throw new UnableToRetrieveUsersFromStorageException($"Users cannot be retrieved for filter {filter} in storage {_storage.Name}");
        }
    }

    public async Task<string> RetrieveStorageUserNameById(string userId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var user = await _usersRequestsFactory.GetUserById(userId, _storage.StorageCredentials).Execute(cancellationToken).ConfigureAwait(false);
            // A user found without a display name is reported the same way as a user that was not
            // found.
            return user?.DisplayName ?? throw new UnableToRetrieveUsersFromStorageException($"User ({userId}) cannot be retrieved");
        }
        catch (MicrosoftGraphStorageException e)
        {
            ServiceLogger.LogException(LoggerName.Default, $"User ({userId}) cannot be retrieved.", e);
            // Unlike RetrieveStorageUsers, this path appends the Graph error message to the
            // exception text.
            throw new UnableToRetrieveUsersFromStorageException($"User ({userId}) cannot be retrieved.: {e.Message}");
        }
    }

    private async Task<IEnumerable<User>> GetGroupMembers(string filter, CancellationToken cancellationToken)
    {
        var groups = await _groupsRequestsFactory.GetGroupsByFilter(_storage.StorageCredentials, _storage.Source.Group)
            .Execute(cancellationToken).ConfigureAwait(false);
        // Only the first group with the configured name is used; any other group sharing that name
        // is ignored.
        var group = groups.FirstOrDefault() ?? throw new UnableToRetrieveUsersFromStorageException(
            $"Group {_storage.Source.Group} of storage {_storage.Name} not found");
        var members = await _groupsRequestsFactory.RetrieveGroupMembers(group.Id, _storage.StorageCredentials)
            .Execute(cancellationToken).ConfigureAwait(false);
        // Filtering happens in memory after all members are loaded, and no MaxUsersRetrieved cap
        // applies on this path. For example, filter 'an' keeps a user named 'Anna' or one whose
        // principal name starts with 'an', ignoring case. An empty filter keeps every user, and
        // members that are not users are dropped.
        return members.OfType<User>().Where(u => string.IsNullOrEmpty(filter) ||
            (u.DisplayName?.StartsWith(filter, StringComparison.OrdinalIgnoreCase) ?? false) ||
            (u.UserPrincipalName?.StartsWith(filter, StringComparison.OrdinalIgnoreCase) ?? false));
    }
}
