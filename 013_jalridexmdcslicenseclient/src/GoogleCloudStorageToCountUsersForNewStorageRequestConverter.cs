/*
 * Builds the count-users request for a Google Cloud storage. It places the credentials JSON and
 * the bucket and folder in the request's GoogleCloudStorage branch with the storage's name and
 * vendor type.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class GoogleCloudStorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            // The storage must be a GoogleCloudStorage, or the cast throws InvalidCastException.
            // The whole credential is the single Json string, copied without a null fallback.
            var googleCloudCredentials = ((jalridex.mdcs.models.GoogleCloudStorage)storage).StorageCredentials;
            var googleCloudCredentialsMessage = new CountUsersForNewStorageRequest.Types.GoogleCloudCredentialsMessage
            {
                Json = googleCloudCredentials.Json,
            };

            var googleCloudSource = ((jalridex.mdcs.models.GoogleCloudStorage)storage).Source;
            // BucketName is passed as is, while a null FolderLocation becomes "".
            var googleCloudSourceMessage = new CountUsersForNewStorageRequest.Types.GoogleCloudSourceMessage
            {
                BucketName = googleCloudSource.BucketName,
                FolderLocation = googleCloudSource.FolderLocation ?? String.Empty
            };

            // Name defaults to empty, and the vendor enum is cast by number, so both enums must
            // keep the same values.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                GoogleCloudStorage = new CountUsersForNewStorageRequest.Types.GoogleCloudStorageMessage
                {
                    GoogleCloudSource = googleCloudSourceMessage,
                    GoogleCloudCredentials = googleCloudCredentialsMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
