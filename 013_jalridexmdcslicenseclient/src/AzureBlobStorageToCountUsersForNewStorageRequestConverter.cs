/*
 * Builds the count-users request for an Azure Blob storage. It maps the service principal
 * credentials and the container into the request's AzureBlobStorage branch, together with the
 * storage's name and vendor type.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class AzureBlobStorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            // Both reads cast the storage to AzureBlobStorage, and any other subtype throws
            // InvalidCastException. All four credential values are copied unchanged.
            var azureBlobCredentials = ((jalridex.mdcs.models.AzureBlobStorage)storage).StorageCredentials;
            var azureBlobCredentialsMessage = new CountUsersForNewStorageRequest.Types.AzureBlobCredentialsMessage
            {
                ClientSecret = azureBlobCredentials.ClientSecret,
                ClientId = azureBlobCredentials.ClientId,
                StorageAccount = azureBlobCredentials.StorageAccount,
                TenantId = azureBlobCredentials.TenantId,
            };

            var azureBlobSource = ((jalridex.mdcs.models.AzureBlobStorage)storage).Source;
            // Container is the only source value, and it becomes "" when null.
            var azureBlobSourceMessage = new CountUsersForNewStorageRequest.Types.AzureBlobSourceMessage
            {
                Container = azureBlobSource.Container ?? String.Empty
            };

            // Name defaults to empty, and the vendor type is cast by its underlying number, so the
            // two enums must stay aligned.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                AzureBlobStorage = new CountUsersForNewStorageRequest.Types.AzureBlobStorageMessage
                {
                    AzureBlobSource = azureBlobSourceMessage,
                    AzureBlobCredentials = azureBlobCredentialsMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
