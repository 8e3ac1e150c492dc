using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Group requests, with the same credentials and select conventions as the user requests.
/// </summary>
public interface IGroupsRequestsFactory
{
    IGraphApiRequest<IEnumerable<Group>> GetGroups(StorageCredentials storageCredentials, string? select = null);
    IGraphApiRequest<IEnumerable<Group>> GetGroups(string serializedCredentials, string? select = null);

    /// <summary>Groups whose display name equals the name, compared without regard to case.</summary>
    IGraphApiRequest<IEnumerable<Group>> GetGroupsByFilter(StorageCredentials storageCredentials, string groupName);
    IGraphApiRequest<IEnumerable<Group>> GetGroupsByFilter(string serializedCredentials, string groupName);

    /// <summary>The members as directory objects; their OdataType tells users, groups and sites apart.</summary>
    IGraphApiRequest<IEnumerable<DirectoryObject>> RetrieveGroupMembers(string groupId, StorageCredentials storageCredentials, string? select = null);
    IGraphApiRequest<IEnumerable<DirectoryObject>> RetrieveGroupMembers(string groupId, string serializedCredentials, string? select = null);

    /// <summary>Null when there is no such group.</summary>
    IGraphApiRequest<Group?> GetGroupById(string groupId, StorageCredentials storageCredentials);
    IGraphApiRequest<Group?> GetGroupById(string groupId, string serializedCredentials);
}
