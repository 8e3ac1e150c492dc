/*
 * Lists groups, expands a group into its members and discovers files in a group's drives. Members
 * come back as generic directory entities, so each one is resolved by its OData type into a group,
 * user or site through the matching request factory and converted to an owner. Members that are
 * not found, or that have any other type, are dropped. File discovery fetches the group's drives
 * and hands them to the shared throttled routine in the base class.
 */
using Microsoft.Graph.Models;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service;

internal sealed class OneDriveGroupExplorer : OneDriveExplorer, IOneDriveGroupExplorer
{
    /// <summary>
    /// These strings are compared exactly against each member's OData type in ToOneDriveOwner; any
    /// other value, including null, falls to the default case.
    /// </summary>
    private const string GroupODataType = "#microsoft.graph.group";
    private const string UserODataType = "#microsoft.graph.user";

    private const string SiteODataType = "#microsoft.graph.site";

    private readonly IGroupsRequestsFactory _groupsRequestsFactory;

    private readonly IUsersRequestsFactory _usersRequestsFactory;

    private readonly ISitesRequestsFactory _sitesRequestsFactory;

    private readonly IDriveRequestsFactory _driveRequestsFactory;

    private readonly StorageCredentials _storageCredentials;

    public OneDriveGroupExplorer(IGroupsRequestsFactory groupsRequestsFactory, IUsersRequestsFactory usersRequestsFactory,
        ISitesRequestsFactory sitesRequestsFactory, IDriveRequestsFactory driveRequestsFactory, IOneDriveFileExplorer oneDriveFileExplorer, StorageCredentials storageCredentials) : base(oneDriveFileExplorer)
    {
        _groupsRequestsFactory = groupsRequestsFactory ?? throw new ArgumentNullException(nameof(groupsRequestsFactory));
        _usersRequestsFactory = usersRequestsFactory ?? throw new ArgumentNullException(nameof(usersRequestsFactory));
        _sitesRequestsFactory = sitesRequestsFactory ?? throw new ArgumentNullException(nameof(sitesRequestsFactory));
        _driveRequestsFactory = driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
        _storageCredentials = storageCredentials ?? throw new ArgumentNullException(nameof(storageCredentials));
    }

    public async Task<IEnumerable<OneDriveOwner?>> RetrieveGroups(string? groupName, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A null name uses the unfiltered request; any non-null name is passed as given to the
        // filtered one.
        var groups = groupName switch
        {
            null => await _groupsRequestsFactory.GetGroups(_storageCredentials).
                Execute(cancellationToken).ConfigureAwait(false),
            _ => await _groupsRequestsFactory.GetGroupsByFilter(_storageCredentials, groupName).
                Execute(cancellationToken).ConfigureAwait(false)
        };
        // The projection is lazy and runs again each time the returned sequence is enumerated.
        return groups.Select(o => o.ToOneDriveOwner());
    }

    public async Task<IEnumerable<OneDriveOwner?>> RetrieveGroupMembers(OneDriveOwner? group, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var allGroupMembers = new List<OneDriveOwner>();
        // group must be non-null, because its Id is read directly.
        var groupMembers = await _groupsRequestsFactory.RetrieveGroupMembers(group!.Id, _storageCredentials).
                            Execute(cancellationToken).ConfigureAwait(false);
        // Members are resolved with at most five lookups in flight, and each lookup is a separate
        // request by id.
        var oneDriveOwners = await groupMembers.WhenAllThrottled(async (e) => await ToOneDriveOwner(e, cancellationToken).
                                                                       ConfigureAwait(false), 5, cancellationToken).ConfigureAwait(false);
        // Unresolved members come back as null and are removed here, so the returned list holds
        // only members that were found.
        allGroupMembers.AddRange(oneDriveOwners.Where(e => e is not null)!);
        return allGroupMembers;
    }

    public async Task ProcessGroupFiles(OneDriveOwner owner, Scan scan, OneDriveBatchFilesDiscoveredHandler fileDiscoveredHandler, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Drives come from the group-specific request, then go through the same throttled
        // discovery used for sites and users.
        var drives = await _driveRequestsFactory.GetGroupDrives(owner!.Id, _storageCredentials).
                        Execute(cancellationToken).ConfigureAwait(false);

        await DiscoverFiles(drives, owner!, scan, fileDiscoveredHandler, cancellationToken).ConfigureAwait(false);
    }

    private async Task<OneDriveOwner?> ToOneDriveOwner(Entity entity, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Each branch issues one request by id. A null result is logged at information level and
        // returned as null, and RetrieveGroupMembers then filters it out, so one missing member
        // does not stop the others.
        switch (entity.OdataType)
        {
            case GroupODataType:
                var group = await _groupsRequestsFactory.GetGroupById(entity.Id, _storageCredentials).
                                Execute(cancellationToken).ConfigureAwait(false);
                if (group is not null)
                {
                    return group.ToOneDriveOwner();
                }
                ServiceLogger.Log(LoggerName.Default, "Group not found: " + entity.Id, LogLevel.Information);
                return null;

            case UserODataType:
                var user = await _usersRequestsFactory.GetUserById(entity.Id, _storageCredentials).
                                Execute(cancellationToken).ConfigureAwait(false);
                if (user is not null)
                {
                    return user.ToOneDriveOwner();
                }
                ServiceLogger.Log(LoggerName.Default, "User not found: " + entity.Id, LogLevel.Information);
                return null;

            case SiteODataType:
                var site = await _sitesRequestsFactory.GetSiteById(entity.Id, _storageCredentials).
                                Execute(cancellationToken).ConfigureAwait(false);
                if (site is not null)
                {
                    return site.ToOneDriveOwner();
                }
                ServiceLogger.Log(LoggerName.Default, "Site not found: " + entity.Id, LogLevel.Information);
                return null;

            // Any other member type is skipped with no request and no log entry.
            default:
                return null;
        }
    }

}
