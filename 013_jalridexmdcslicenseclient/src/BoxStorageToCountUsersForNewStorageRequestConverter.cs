/*
 * Builds the count-users request for a Box storage. Six credential values and four source
 * selectors are copied into the nested messages, then placed in the request's BoxStorage branch
 * together with the storage's name and vendor type.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class BoxStorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            // Both casts to BoxStorage happen before any message is built, so a wrong subtype
            // fails with InvalidCastException before any work is done.
            var boxStorageCredentials = ((jalridex.mdcs.models.BoxStorage)storage).StorageCredentials;
            var boxStorageSource = ((jalridex.mdcs.models.BoxStorage)storage).Source;

            // All six credential values are copied as they are, with no empty-string fallback.
            var boxCredentialsMessage = new CountUsersForNewStorageRequest.Types.BoxCredentialsMessage
            {
                ClientId = boxStorageCredentials.ClientId,
                ClientSecret = boxStorageCredentials.ClientSecret,
                EnterpriseId = boxStorageCredentials.EnterpriseId,
                PrivateKey = boxStorageCredentials.PrivateKey,
                JwtPrivateKeyPassword = boxStorageCredentials.JwtPrivateKeyPassword,
                JwtPublicKeyId = boxStorageCredentials.JwtPublicKeyId
            };

            // Every source value defaults to "". For example, a source with only UserId "42" set
            // sends FolderPath, UserName and GroupName as empty strings.
            var boxSourceMessage = new CountUsersForNewStorageRequest.Types.BoxSourceMessage
            {
                FolderPath = boxStorageSource.FolderPath ?? String.Empty,
                UserId = boxStorageSource.UserId ?? String.Empty,
                UserName = boxStorageSource.UserName ?? String.Empty,
                GroupName = boxStorageSource.GroupName ?? String.Empty
            };

            // Name defaults to empty, and the vendor type is cast by underlying number.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                BoxStorage = new CountUsersForNewStorageRequest.Types.BoxStorageMessage
                {
                    BoxCredentials = boxCredentialsMessage,
                    BoxSource = boxSourceMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
