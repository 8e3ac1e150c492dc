/*
 * Builds Microsoft Graph user queries on top of one private GetUsers, which sets select, filter
 * and top and then either follows every page or keeps only the first. The public methods choose
 * those settings. Plain listings and principal-name lookups read all pages, while searches and the
 * existence check keep a single page capped by top. Lookups by id use their own builder with
 * OrIfNotFound, the same way sites do.
 */
using jalridex.mdcs.models;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using User = Microsoft.Graph.Models.User;

namespace jalridex.mdcs.microsoft;

public sealed class UsersRequestsFactory : GraphRequestsFactoryBase, IUsersRequestsFactory
{
    public UsersRequestsFactory(IGraphServiceClientFactory graphServiceClientFactory, IGraphApiRetryPolicyFactory graphApiRetryPolicyFactory)
        : base(graphServiceClientFactory, graphApiRetryPolicyFactory)
    {
    }

    public IGraphApiRequest<IEnumerable<User>> GetUsers(StorageCredentials storageCredentials, string? select = null) =>
        GetUsers(Client(storageCredentials), select, null, null, true);

    public IGraphApiRequest<IEnumerable<User>> GetUsers(string serializedCredentials, string? select = null) =>
        GetUsers(Client(serializedCredentials), select, null, null, true);

    /// <summary>
    /// Matches the principal name exactly, as userPrincipalName eq followed by the Quote result,
    /// and still reads every page of matches.
    /// </summary>
    public IGraphApiRequest<IEnumerable<User>> GetUsersByPrincipalName(StorageCredentials storageCredentials, string userPrincipalName) =>
        GetUsers(Client(storageCredentials), null, $"userPrincipalName eq {Quote(userPrincipalName)}", null, true);

    /// <summary>
    /// An empty filter sends no $filter at all, so the call returns the first top users of one
    /// page. Otherwise the display name or the principal name must start with the quoted text.
    /// </summary>
    public IGraphApiRequest<IEnumerable<User>> SearchUsers(StorageCredentials storageCredentials, string filter, int top) =>
        GetUsers(Client(storageCredentials), null,
            string.IsNullOrEmpty(filter) ? null : $"startswith(displayName,{Quote(filter)}) or startswith(userPrincipalName,{Quote(filter)})", top, false);

    /// <summary>
    /// Asks for at most one user on one page, so a non-empty result means the credentials can see
    /// at least one user.
    /// </summary>
    public IGraphApiRequest<IEnumerable<User>> CheckIfUsersExists(StorageCredentials storageCredentials, string? select = null) =>
        GetUsers(Client(storageCredentials), select, null, 1, false);

    public IGraphApiRequest<User?> GetUserById(string userId, StorageCredentials storageCredentials) => GetUserById(Client(storageCredentials), userId);

    public IGraphApiRequest<User?> GetUserById(string userId, string serializedCredentials) => GetUserById(Client(serializedCredentials), userId);

    private IGraphApiRequest<IEnumerable<User>> GetUsers(Func<GraphServiceClient> client, string? select, string? filter, int? top, bool allPages) =>
        Request(client, $"GetUsers (filter: {filter}, select: {select})", async (graphClient, token) =>
        {
            var page = await graphClient.Users.GetAsync(c =>
            {
                c.QueryParameters.Select = Select(select);
                c.QueryParameters.Filter = filter;
                c.QueryParameters.Top = top;
            }, token).ConfigureAwait(false);
            // On the single-page path, a null page or a null Value gives an empty sequence instead
            // of null.
            return allPages
                ? await AllPages<User, UserCollectionResponse>(graphClient, page, token).ConfigureAwait(false)
                : page?.Value ?? [];
        });

    private IGraphApiRequest<User?> GetUserById(Func<GraphServiceClient> client, string userId) =>
        Request(client, $"GetUserById ({userId})", (graphClient, token) =>
            OrIfNotFound(graphClient.Users[userId].GetAsync(cancellationToken: token), null));
}
