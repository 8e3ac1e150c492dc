/*
 * Builds Graph requests that list groups, find groups by display name, read a group's members, or
 * fetch one group by id. Each overload accepts either a credentials object or serialized
 * credentials. It resolves a client function and defers to a private method that passes a named
 * lambda to Request. The list requests collect all pages through AllPages. Unlike the drive
 * factories, these requests pass no exception wrapper to Request.
 */
using jalridex.mdcs.models;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public sealed class GroupsRequestsFactory : GraphRequestsFactoryBase, IGroupsRequestsFactory
{
    public GroupsRequestsFactory(IGraphServiceClientFactory graphServiceClientFactory, IGraphApiRetryPolicyFactory graphApiRetryPolicyFactory)
        : base(graphServiceClientFactory, graphApiRetryPolicyFactory)
    {
    }

    public IGraphApiRequest<IEnumerable<Group>> GetGroups(StorageCredentials storageCredentials, string? select = null) =>
        GetGroups(Client(storageCredentials), select, null);

    public IGraphApiRequest<IEnumerable<Group>> GetGroups(string serializedCredentials, string? select = null) =>
        GetGroups(Client(serializedCredentials), select, null);

    /// <summary>
    /// Matches the display name exactly through an OData eq filter, with Quote applied to the name
    /// before it is inserted.
    /// </summary>
    public IGraphApiRequest<IEnumerable<Group>> GetGroupsByFilter(StorageCredentials storageCredentials, string groupName) =>
        GetGroups(Client(storageCredentials), null, $"displayName eq {Quote(groupName)}");

    public IGraphApiRequest<IEnumerable<Group>> GetGroupsByFilter(string serializedCredentials, string groupName) =>
        GetGroups(Client(serializedCredentials), null, $"displayName eq {Quote(groupName)}");

    public IGraphApiRequest<IEnumerable<DirectoryObject>> RetrieveGroupMembers(string groupId, StorageCredentials storageCredentials, string? select = null) =>
        RetrieveGroupMembers(Client(storageCredentials), groupId, select);

    public IGraphApiRequest<IEnumerable<DirectoryObject>> RetrieveGroupMembers(string groupId, string serializedCredentials, string? select = null) =>
        RetrieveGroupMembers(Client(serializedCredentials), groupId, select);

    public IGraphApiRequest<Group?> GetGroupById(string groupId, StorageCredentials storageCredentials) => GetGroupById(Client(storageCredentials), groupId);

    public IGraphApiRequest<Group?> GetGroupById(string groupId, string serializedCredentials) => GetGroupById(Client(serializedCredentials), groupId);

    private IGraphApiRequest<IEnumerable<Group>> GetGroups(Func<GraphServiceClient> client, string? select, string? filter) =>
        Request(client, $"GetGroups (filter: {filter}, select: {select})", async (graphClient, token) =>
        {
            var page = await graphClient.Groups.GetAsync(c =>
            {
                // The select string is passed through Select, and a null filter leaves the listing
                // unfiltered.
                c.QueryParameters.Select = Select(select);
                c.QueryParameters.Filter = filter;
            }, token).ConfigureAwait(false);
            return await AllPages<Group, GroupCollectionResponse>(graphClient, page, token).ConfigureAwait(false);
        });

    private IGraphApiRequest<IEnumerable<DirectoryObject>> RetrieveGroupMembers(Func<GraphServiceClient> client, string groupId, string? select) =>
        Request(client, $"RetrieveGroupMembers ({groupId})", async (graphClient, token) =>
        {
            // Members can be users or other directory objects, so the result is typed as
            // DirectoryObject; OneDriveStorageUsersRetriever keeps only the User entries.
            var page = await graphClient.Groups[groupId].Members.GetAsync(c => c.QueryParameters.Select = Select(select), token).ConfigureAwait(false);
            return await AllPages<DirectoryObject, DirectoryObjectCollectionResponse>(graphClient, page, token).ConfigureAwait(false);
        });

    /// <summary>
    /// Passes null to OrIfNotFound as its fallback result, as the drive lookups do.
    /// </summary>
    private IGraphApiRequest<Group?> GetGroupById(Func<GraphServiceClient> client, string groupId) =>
        Request(client, $"GetGroupById ({groupId})", (graphClient, token) =>
            OrIfNotFound(graphClient.Groups[groupId].GetAsync(cancellationToken: token), null));
}
