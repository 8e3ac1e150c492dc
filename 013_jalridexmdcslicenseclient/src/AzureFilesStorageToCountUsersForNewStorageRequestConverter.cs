/*
 * Builds the count-users request for an Azure Files storage. Account name, key and share name go
 * into the credentials message, the folder goes into the source message, and both are placed in
 * the request's AzureFilesStorage branch.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class AzureFilesStorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            // Casting to AzureFilesStorage throws InvalidCastException for any other subtype.
            // ShareName is carried in the credentials message rather than the source message, and
            // it is copied without a null fallback.
            var azureFilesCredentials = ((jalridex.mdcs.models.AzureFilesStorage)storage).StorageCredentials;
            var azureFilesCredentialsMessage = new CountUsersForNewStorageRequest.Types.AzureFilesCredentialsMessage
            {
                AccountName = azureFilesCredentials.AccountName,
                AccountKey = azureFilesCredentials.AccountKey,
                ShareName = azureFilesCredentials.ShareName,
            };

            var azureFilesSource = ((jalridex.mdcs.models.AzureFilesStorage)storage).Source;
            // A null FolderLocation is sent as an empty string.
            var azureFilesSourceMessage = new CountUsersForNewStorageRequest.Types.AzureFilesSourceMessage
            {
                FolderLocation = azureFilesSource.FolderLocation ?? String.Empty
            };

            // Name defaults to "", and the vendor enum is converted by number, which requires
            // matching values in both enums.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                AzureFilesStorage = new CountUsersForNewStorageRequest.Types.AzureFilesStorageMessage
                {
                    AzureFilesSource = azureFilesSourceMessage,
                    AzureFilesCredentials = azureFilesCredentialsMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
