using jalridex.mdcs.models;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

/// <summary>
/// Drive listings of users, groups and sites; an owner without a drive (404) gives an empty list.
/// Failures throw StorageDrivesRequestException.
/// </summary>
public interface IDriveRequestsFactory
{
    IGraphApiRequest<IEnumerable<Drive>> GetUserDrives(string userId, StorageCredentials storageCredentials);

    IGraphApiRequest<IEnumerable<Drive>> GetGroupDrives(string groupId, StorageCredentials storageCredentials);

    IGraphApiRequest<IEnumerable<Drive>> GetSitesDrives(string siteId, StorageCredentials storageCredentials);

    /// <summary>
    /// The drives of an owner named by its OData type ("microsoft.graph.user", "microsoft.graph.group"
    /// or "microsoft.graph.site", with or without the leading '#').
    /// </summary>
    IGraphApiRequest<IEnumerable<Drive>> GetDrivesByODataType(string ownerId, string oDataType, string serializedCredentials);

    /// <summary>The drive with its owner; null when there is no such drive.</summary>
    IGraphApiRequest<Drive?> GetDriveOwner(string driveId, StorageCredentials storageCredentials);
}
