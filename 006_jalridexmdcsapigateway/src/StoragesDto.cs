/*
 * Response shapes for storage lookups: a count of storages, a storage's user name, lists of
 * storages, users and locations, and a location name. Four of them pair a serialized payload with
 * an internal ResultType that has no DataMember. That keeps the outcome out of the serialized
 * output, so only the payload is written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class GetStoragesCountByStorageTypeDto
    {
        [DataMember]
        public long StoragesCount { get; set;}
    }

    [DataContract]
    public sealed class GetStorageUserNameDto : RestResponse
    {
        [DataMember]
        public string? UserName { get; set; }

        /// <summary>
        /// Result is init-only, so the outcome is fixed when the object is created, and an object
        /// built without setting it reads as Success, the zero member.
        /// </summary>
        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success = 0,
            StorageNotFound = 1,
            StorageIsNotUserCompatible = 2,
            UserNotFound = 3
        }
    }

    [DataContract]
    public sealed class EnumerateStoragesDto
    {
        /// <summary>
        /// Entries is typed as StorageDto, so provider subclasses such as AmazonS3StorageDto can
        /// appear in the list.
        /// </summary>
        [DataMember]
        public IEnumerable<StorageDto>? Entries { get; set; }
    }

    [DataContract]
    public sealed class EnumerateStorageUsersDto : RestResponse
    {
        [DataMember]
        public IEnumerable<StorageUserDto>? Entries { get; set; }

        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success = 0,
            NotFound = 1,
            UsersNotAvailableForStorage = 2,
            ErrorRequestingStorageUsers = 3
        }
    }

    [DataContract]
    public sealed class EnumerateStorageLocationsDto : RestResponse
    {
        [DataMember]
        public IEnumerable<StorageLocationDto>? Entries { get; set; }

        /// <summary>
        /// Same init-only pattern as the user-name lookup: leaving Result unset means Success.
        /// </summary>
        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success = 0,
            NotFound = 1,
            LocationsNotAvailableForStorage = 2,
            ErrorRequestingStorageLocations = 3
        }
    }

    [DataContract]
    public sealed class GetStorageLocationNameDto : RestResponse
    {
        [DataMember]
        public string? LocationName { get; set; }

        internal ResultType Result { get; init; }

        internal enum ResultType
        {
            Success = 0,
            StorageNotFound = 1,
            StorageIsNotLocationCompatible = 2,
            LocationNotFound = 3
        }
    }
}
