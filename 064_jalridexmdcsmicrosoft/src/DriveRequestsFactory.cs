/*
 * Builds Graph requests that list the drives owned by a user, group or site, or that fetch one
 * drive by id. Every owner kind funnels into GetDrives, which picks the Graph collection from the
 * OData type name and gathers the remaining pages through AllPages. Failures are wrapped as
 * StorageDrivesRequestException.
 */
using jalridex.mdcs.models;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace jalridex.mdcs.microsoft;

public sealed class DriveRequestsFactory : GraphRequestsFactoryBase, IDriveRequestsFactory
{
    public DriveRequestsFactory(IGraphServiceClientFactory graphServiceClientFactory, IGraphApiRetryPolicyFactory graphApiRetryPolicyFactory)
        : base(graphServiceClientFactory, graphApiRetryPolicyFactory)
    {
    }

    public IGraphApiRequest<IEnumerable<Drive>> GetUserDrives(string userId, StorageCredentials storageCredentials) =>
        GetDrives(Client(storageCredentials), "microsoft.graph.user", userId);

    public IGraphApiRequest<IEnumerable<Drive>> GetGroupDrives(string groupId, StorageCredentials storageCredentials) =>
        GetDrives(Client(storageCredentials), "microsoft.graph.group", groupId);

    public IGraphApiRequest<IEnumerable<Drive>> GetSitesDrives(string siteId, StorageCredentials storageCredentials) =>
        GetDrives(Client(storageCredentials), "microsoft.graph.site", siteId);

    /// <summary>
    /// Strips a leading '#', so the annotation form '#microsoft.graph.user' matches the switch key
    /// 'microsoft.graph.user'. Any other type makes GetDrives throw ArgumentOutOfRangeException.
    /// </summary>
    public IGraphApiRequest<IEnumerable<Drive>> GetDrivesByODataType(string ownerId, string oDataType, string serializedCredentials) =>
        GetDrives(Client(serializedCredentials), oDataType.TrimStart('#'), ownerId);

    public IGraphApiRequest<Drive?> GetDriveOwner(string driveId, StorageCredentials storageCredentials) =>
        Request(Client(storageCredentials), $"GetDriveOwner ({driveId})", (graphClient, token) =>
            OrIfNotFound(graphClient.Drives[driveId].GetAsync(cancellationToken: token), null), Wrap);

    private IGraphApiRequest<IEnumerable<Drive>> GetDrives(Func<GraphServiceClient> client, string ownerType, string ownerId) =>
        Request(client, $"GetDrives ({ownerType} {ownerId})", async (graphClient, token) =>
        {
            // The throw arm runs inside the request lambda, so an unknown owner type fails when
            // the request executes, not when it is created.
            var page = await OrIfNotFound(ownerType switch
            {
                "microsoft.graph.user" => graphClient.Users[ownerId].Drives.GetAsync(cancellationToken: token),
                "microsoft.graph.group" => graphClient.Groups[ownerId].Drives.GetAsync(cancellationToken: token),
                "microsoft.graph.site" => graphClient.Sites[ownerId].Drives.GetAsync(cancellationToken: token),
                _ => throw new ArgumentOutOfRangeException(nameof(ownerType), $"No drives for owner type {ownerType}")
            }, null).ConfigureAwait(false);
            // The first page, already fetched, is handed to AllPages, which follows it to collect
            // every drive.
            return await AllPages<Drive, DriveCollectionResponse>(graphClient, page, token).ConfigureAwait(false);
        }, Wrap);

    private static MicrosoftGraphStorageException Wrap(string message, Exception exception) => new StorageDrivesRequestException(message, exception);
}
