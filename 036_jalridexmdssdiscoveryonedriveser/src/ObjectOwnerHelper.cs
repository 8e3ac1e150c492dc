/*
 * Looks up the owner of a OneDrive object through the Graph request factories and maps it into an
 * ObjectOwnerInformation. The OData type string picks a user, group or site lookup. The storage
 * credentials are serialized to JSON once per call and passed to whichever factory is used.
 * Rediscovery calls it before fetching the item, and both discovery factories hand it on to the
 * strategies they build.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class ObjectOwnerHelper : IObjectOwnerHelper
{
    private readonly IUsersRequestsFactory _usersRequestsFactory;
    private readonly IGroupsRequestsFactory _groupsRequestsFactory;
    private readonly ISitesRequestsFactory _sitesRequestsFactory;

    public ObjectOwnerHelper(IUsersRequestsFactory usersRequestsFactory, IGroupsRequestsFactory groupsRequestsFactory,
        ISitesRequestsFactory sitesRequestsFactory)
    {
        _usersRequestsFactory = usersRequestsFactory;
        _groupsRequestsFactory = groupsRequestsFactory;
        _sitesRequestsFactory = sitesRequestsFactory;
    }

    public async Task<ObjectOwnerInformation?> GetObjectOwner(string ownerId, string oDataType,
        OneDriveStorageMessage oneDriveStorageMessage, CancellationToken cancellationToken)
    {
        // Checked before serialization or any Graph request, so a cancelled call does no network
        // work.
        cancellationToken.ThrowIfCancellationRequested();

        ObjectOwnerInformation? ownerInformation = null;

        // A null serialization result becomes an empty string, so the request factories always
        // receive a non-null string.
        var oneDriveStorageCredentialsJson =
            JsonParser<OneDriveStorageCredentialsMessage>.Serialize(oneDriveStorageMessage.OneDriveStorageCredentials) ??
            string.Empty;

        // An oDataType other than these three literal values matches no case. ownerInformation
        // then stays null and the method returns null, the same result as a lookup that finds
        // nothing.
        switch (oDataType)
        {
            case "microsoft.graph.user":
                var user = await _usersRequestsFactory.GetUserById(ownerId, oneDriveStorageCredentialsJson)
                    .Execute(cancellationToken).ConfigureAwait(false);
                if (user == null)
                {
                    return null;
                }

                ownerInformation = new ObjectOwnerInformation(user.Id, user.UserPrincipalName, user.DisplayName,
                    user.Mail, oDataType);
                break;
            case "microsoft.graph.group":
                var group = await _groupsRequestsFactory.GetGroupById(ownerId, oneDriveStorageCredentialsJson)
                    .Execute(cancellationToken).ConfigureAwait(false);
                if (group == null)
                {
                    return null;
                }

                // For groups, DisplayName fills both the second and third arguments, where a user
                // passes UserPrincipalName and DisplayName.
                ownerInformation = new ObjectOwnerInformation(group.Id, group.DisplayName, group.DisplayName,
                    group.Mail, oDataType);
                break;
            case "microsoft.graph.site":
                var site = await _sitesRequestsFactory.GetSiteById(ownerId, oneDriveStorageCredentialsJson)
                    .Execute(cancellationToken).ConfigureAwait(false);
                if (site == null)
                {
                    return null;
                }

                // Sites also repeat DisplayName, and pass WebUrl in the slot where users and
                // groups pass Mail.
                ownerInformation = new ObjectOwnerInformation(site.Id, site.DisplayName, site.DisplayName, site.WebUrl,
                    oDataType);
                break;
        }

        return ownerInformation;
    }
}
