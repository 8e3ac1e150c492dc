/*
 * Builds the count-users request message from one storage model.
 */
namespace jalridex.mdcs.license.client
{
    public interface IStorageToCountUsersForNewStorageRequestConverter
    {
        CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage);
    }
}
