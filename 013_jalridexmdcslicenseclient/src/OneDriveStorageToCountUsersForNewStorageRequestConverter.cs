/*
 * Builds the count-users request for a OneDrive storage. It maps tenant, client id and secret into
 * the credentials message and the group into the source message, inside the request's
 * OneDriveStorage branch.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class OneDriveStorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            // Casting to OneDriveStorage throws InvalidCastException for other subtypes. The three
            // credential values are copied without null fallbacks.
            var oneDriveCredentials = ((jalridex.mdcs.models.OneDriveStorage)storage).StorageCredentials;
            var oneDriveCredentialsMessage = new CountUsersForNewStorageRequest.Types.OneDriveCredentialsMessage
            {
                ClientSecret = oneDriveCredentials.ClientSecret,
                ClientId = oneDriveCredentials.ClientId,
                TenantId = oneDriveCredentials.TenantId,
            };

            var oneDriveSource = ((jalridex.mdcs.models.OneDriveStorage)storage).Source;
            // Group is the only source value, and a null group is sent as "".
            var oneDriveSourceMessage = new CountUsersForNewStorageRequest.Types.OneDriveSourceMessage
            {
                Group = oneDriveSource.Group ?? String.Empty
            };

            // Name defaults to empty, and the vendor enum is cast by its number, so the two enums
            // must keep matching values.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                OneDriveStorage = new CountUsersForNewStorageRequest.Types.OneDriveStorageMessage
                {
                    OneDriveSource = oneDriveSourceMessage,
                    OneDriveCredentials = oneDriveCredentialsMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
