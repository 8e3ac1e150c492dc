/*
 * Projects storage locations to DTOs with their id, name and availability. Null input gives null,
 * and the projection is deferred until the result is enumerated.
 */
using jalridex.mdcs.storages;

namespace jalridex.mdcs.api.gateway
{
    internal static class StorageLocationToStorageLocationDtoConverter
    {
        public static IEnumerable<StorageLocationDto>? Convert(IEnumerable<StorageLocation>? storageLocations)
        {
            if (storageLocations == null)
            {
                return null;
            }

            return storageLocations.Select(e => new StorageLocationDto
            {
                Id = e.Id,
                Name = e.Name,
                IsAvailable = e.IsAvailable
            });
        }
    }
}
