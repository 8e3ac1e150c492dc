/*
 * Discovers the OneDrive drives a storage can reach and returns them as serialized
 * directory-detail strings. With no configured group, it collects owners from three sources in
 * turn: licensed users, all groups, then all sites. With a group, it looks the group up by name
 * and uses the group plus its members as owners. In both cases GetDrivesIds asks for each owner's
 * drives one owner at a time. The credentials are serialized again for every request batch and
 * must not serialize to blank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Serilog;
using Microsoft.Graph.Models;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class StorageDiscoveryHandler : IStorageDiscoveryHandler

{
    private readonly IUsersRequestsFactory _usersRequestsFactory;
    private readonly IGroupsRequestsFactory _groupsRequestsFactory;
    private readonly ISitesRequestsFactory _sitesRequestsFactory;
    private readonly IDriveRequestsFactory _driveRequestsFactory;


    public StorageDiscoveryHandler(
        IUsersRequestsFactory usersRequestsFactory,
        IGroupsRequestsFactory groupsRequestsFactory,
        ISitesRequestsFactory sitesRequestsFactory,
        IDriveRequestsFactory driveRequestsFactory)
    {
        _usersRequestsFactory = usersRequestsFactory ?? throw new ArgumentNullException(nameof(usersRequestsFactory));
        _groupsRequestsFactory = groupsRequestsFactory ?? throw new ArgumentNullException(nameof(groupsRequestsFactory));
        _sitesRequestsFactory = sitesRequestsFactory ?? throw new ArgumentNullException(nameof(sitesRequestsFactory));
        _driveRequestsFactory = driveRequestsFactory ?? throw new ArgumentNullException(nameof(driveRequestsFactory));
    }

    public async Task<DiscoveryRequestFinishedInformation> HandleStorageDiscoveryInformation(
        OneDriveStorageMessage storageMessage,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var drivesIds = new List<string>();
        // A blank group name means tenant-wide discovery; any other value limits discovery to that
        // group and its members.
        if (string.IsNullOrWhiteSpace(storageMessage.OneDriveStorageSource.Group))
        {
            // Owners are processed as users, then groups, then sites, and their results are
            // appended in that order. A failure in any stage stops discovery, and nothing from
            // earlier stages is returned.
            drivesIds.AddRange(await ProcessOwnersDrives("microsoft.graph.user", storageMessage, cancellationToken)
                .ConfigureAwait(false));
            drivesIds.AddRange(await ProcessOwnersDrives("microsoft.graph.group", storageMessage, cancellationToken)
                .ConfigureAwait(false));
            drivesIds.AddRange(await ProcessOwnersDrives("microsoft.graph.site", storageMessage, cancellationToken)
                .ConfigureAwait(false));
        }
        else
        {
            var serializedStorageCredentials =
                JsonParser<OneDriveStorageCredentialsMessage>.Serialize(storageMessage.OneDriveStorageCredentials);
            if (string.IsNullOrWhiteSpace(serializedStorageCredentials))
                throw new DiscoveryException("Invalid storage credentials",
                    new ArgumentNullException(nameof(serializedStorageCredentials)));
            // The filter result may hold several groups, so the match is narrowed below.
            var storageGroups = await _groupsRequestsFactory
                .GetGroupsByFilter(serializedStorageCredentials, storageMessage.OneDriveStorageSource.Group)
                .Execute(cancellationToken).ConfigureAwait(false);
            // The first group whose display name equals the configured name, ignoring case under
            // the current culture, is chosen; later groups with the same name are ignored.
            var storageGroup = storageGroups
                .FirstOrDefault(o => string.Equals(storageMessage.OneDriveStorageSource.Group, o.DisplayName,
                    StringComparison.CurrentCultureIgnoreCase));
            if (storageGroup is null)
                throw new DiscoveryException($"Base group {storageMessage.OneDriveStorageSource.Group} not found",
                    new ArgumentNullException(nameof(storageGroup)));
            var owners = await _groupsRequestsFactory
                .RetrieveGroupMembers(storageGroup.Id, serializedStorageCredentials, "id")
                .Execute(cancellationToken).ConfigureAwait(false);
            // The group itself is placed before its members, so its drives come first. TrimStart
            // turns "#microsoft.graph.user" into "microsoft.graph.user", the form GetDrivesIds
            // passes on.
            var contentOwners = owners.Prepend(storageGroup)
                .Select(o => (Id: o.Id, OdataType: o.OdataType.TrimStart('#')));
            var drivesIdsEnumeration =
                await GetDrivesIds(contentOwners, serializedStorageCredentials, cancellationToken).ConfigureAwait(false);
            drivesIds = drivesIdsEnumeration.ToList();
        }

        return new DiscoveryRequestFinishedInformation(DiscoveryRequestFinishedState.StorageDiscoveryCompleted,
            String.Empty, drivesIds);
    }

    /// <summary>
    /// Loads every owner of one kind and returns the serialized details of their drives. The kind
    /// must be one of the three strings the switch accepts.
    /// </summary>
    private async Task<IEnumerable<string>> ProcessOwnersDrives(string oDataType,
        OneDriveStorageMessage storageMessage, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var serializedStorageCredentials =
            JsonParser<OneDriveStorageCredentialsMessage>.Serialize(storageMessage.OneDriveStorageCredentials);
        if (string.IsNullOrWhiteSpace(serializedStorageCredentials))
            throw new DiscoveryException("Invalid storage credentials",
                new ArgumentNullException(nameof(serializedStorageCredentials)));
        IEnumerable<(string Id, string OdataType)> contentOwners;

        try
        {
            // Each branch calls ToList inside the try, so request failures are raised here and
            // caught below.
            contentOwners = oDataType switch
            {
                "microsoft.graph.user" => (await _usersRequestsFactory
                        .GetUsers(serializedStorageCredentials, QuerySelections.SelectUserWithLicenseProperties)
                        .Execute(cancellationToken).ConfigureAwait(false)).Where(p => p.AssignedLicenses?.Any() == true)
                    .Select(o => (Id: o.Id, OdataType: o.OdataType.TrimStart('#')))
                    .ToList(),

                "microsoft.graph.group" => (await _groupsRequestsFactory
                        .GetGroups(serializedStorageCredentials, "id")
                        .Execute(cancellationToken).ConfigureAwait(false))
                    .Select(o => (Id: o.Id, OdataType: o.OdataType.TrimStart('#')))
                    .ToList(),

                "microsoft.graph.site" => (await _sitesRequestsFactory.GetSites(serializedStorageCredentials)
                        .Execute(cancellationToken).ConfigureAwait(false))
                    .Select(o => (Id: o.Id, OdataType: o.OdataType.TrimStart('#')))
                    .ToList(),

                _ => throw new ArgumentOutOfRangeException(nameof(oDataType), $"No such _odataType type: {oDataType}")
            };
        }
        catch (MicrosoftGraphStorageException e)
        {
            // The log uses the message's structured template and values, while the rethrown
            // exception carries only the storage name.
            var logInfo = storageMessage.GetLogInfo();
            Log.Error(e, $"Failed to retrieve the owners from storage {logInfo.Template}.", logInfo.DataObjects);
            throw new DiscoveryException($"Failed to retrieve the owners from storage {storageMessage.Name}.", e);
        }

        // Drive lookups run outside the try, so their errors propagate without the logging or
        // wrapping done above.
        return await GetDrivesIds(contentOwners, serializedStorageCredentials, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Owners are queried one after another, and cancellation is checked before each owner.
    /// Example: owner u1 of type "microsoft.graph.user" with drives d1 and d2 adds two entries.
    /// </summary>
    private async Task<IEnumerable<string>> GetDrivesIds(
        IEnumerable<(string Id, string OdataType)> contentOwners,
        string serializedStorageCredentials,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var drivesIds = new List<string>();

        foreach (var (userId, oDataType) in contentOwners)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var ownerDrives = (await _driveRequestsFactory.GetDrivesByODataType(userId, oDataType, serializedStorageCredentials)
                    .Execute(cancellationToken).ConfigureAwait(false))
                .Where(o => !string.IsNullOrWhiteSpace(o.Id))
                .ToList();

            // Each entry is a JSON OneDriveDirectoryDetails of drive id, owner id, an empty string
            // and the owner's type. A null serialization is stored as an empty string, so the
            // entry count still matches the drive count.
            drivesIds.AddRange(
                ownerDrives.Select(e => JsonParser<OneDriveDirectoryDetails>.Serialize(
                    new OneDriveDirectoryDetails(e.Id, userId, string.Empty, oDataType)) ?? string.Empty));
        }

        return drivesIds;
    }
}
