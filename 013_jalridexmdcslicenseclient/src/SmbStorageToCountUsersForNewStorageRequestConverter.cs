/*
 * Builds the count-users request for an SMB storage. It maps user, password and server into the
 * credentials message and the share path into the source message, inside the request's SmbStorage
 * branch.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class SmbStorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            // Both reads need an SmbStorage, or they throw InvalidCastException. User is copied as
            // is, while Password and Server become "" when null.
            var smbCredentials = ((jalridex.mdcs.models.SmbStorage)storage).StorageCredentials;
            var smbCredentialsMessage = new CountUsersForNewStorageRequest.Types.SmbCredentialsMessage
            {
                User = smbCredentials.User,
                Password = smbCredentials.Password ?? String.Empty,
                Server = smbCredentials.Server ?? String.Empty
            };

            var smbSource = ((jalridex.mdcs.models.SmbStorage)storage).Source;
            // The model's SharePath is sent in the message's Share field, defaulting to "".
            var smbSourceMessage = new CountUsersForNewStorageRequest.Types.SmbSourceMessage
            {
                Share = smbSource.SharePath ?? String.Empty
            };

            // Name defaults to empty, and the vendor type is cast by number.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                SmbStorage = new CountUsersForNewStorageRequest.Types.SmbStorageMessage
                {
                    SmbSource = smbSourceMessage,
                    SmbCredentials = smbCredentialsMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
