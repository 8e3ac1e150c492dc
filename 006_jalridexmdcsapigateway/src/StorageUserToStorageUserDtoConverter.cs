/*
 * Projects storage users to DTOs with their id, user name, full name and email. Null input gives
 * null, and conversion is deferred until enumeration.
 */
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    internal static class StorageUserToStorageUserDtoConverter
    {
        public static IEnumerable<StorageUserDto>? Convert(IEnumerable<StorageUser>? storageUsers)
        {
            if (storageUsers == null)
            {
                return null;
            }

            return storageUsers.Select(e => new StorageUserDto
            {
                Id = e.Id,
                UserName = e.UserName,
                FullName = e.FullName,
                Email = e.Email
            });
        }
    }
}
