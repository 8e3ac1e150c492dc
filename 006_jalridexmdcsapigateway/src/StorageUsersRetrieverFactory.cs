/*
 * Returns a users retriever for a storage based on its vendor. OneDrive storages get a retriever
 * built from the users and groups request factories, and Box storages one built from the Box
 * client and Box request factories. All four factories are required at construction, even though
 * each call uses only two of them.
 */
using jalridex.mdcs.box;
using jalridex.mdcs.microsoft;
using jalridex.mdcs.models;
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway;

public sealed class StorageUsersRetrieverFactory : IStorageUsersRetrieverFactory
{
    private readonly IBoxClientFactory _boxClientFactory;
    private readonly IUsersRequestsFactory _usersRequestsFactory;
    private readonly IGroupsRequestsFactory _groupsRequestsFactory;
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    public StorageUsersRetrieverFactory(
        IUsersRequestsFactory usersRequestsFactory,
        IGroupsRequestsFactory groupsRequestsFactory,
        IBoxClientFactory boxClientFactory,
        IBoxRequestsFactory boxRequestsFactory)
    {
        _usersRequestsFactory = usersRequestsFactory ?? throw new ArgumentNullException(nameof(usersRequestsFactory));
        _groupsRequestsFactory = groupsRequestsFactory ?? throw new ArgumentNullException(nameof(groupsRequestsFactory));
        _boxClientFactory = boxClientFactory ?? throw new ArgumentNullException(nameof(boxClientFactory));
        _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
    }

    public IStorageUsersRetriever Create(Storage storage)
    {
        // Dispatch is on VendorType, not on ProtocolType as in StorageIdentityQueryFactory. The
        // storage is cast to the vendor's concrete class, so a mismatch throws
        // InvalidCastException. Any other vendor throws UsersNotAvailableForStorageException
        // naming the storage type.
        return storage.StorageType.VendorType switch
        {
            StorageVendorType.OneDrive    => new OneDriveStorageUsersRetriever(_usersRequestsFactory, _groupsRequestsFactory, (OneDriveStorage)storage),
            StorageVendorType.Box         => new BoxStorageUsersRetriever(_boxClientFactory, _boxRequestsFactory, (BoxStorage)storage),
            _                             => throw new UsersNotAvailableForStorageException($"{storage.StorageType.Name} does not support retrieving users")
        };
    }
}
