/*
 * Picks the converter that turns a storage of a given type into a count-users request.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.license.client
{
    public interface IStorageToCountUsersForNewStorageRequestFactory
    {
        IStorageToCountUsersForNewStorageRequestConverter CreateStorageToCountUsersForNewStorageRequestConverter(StorageType storageType);
    }
}
