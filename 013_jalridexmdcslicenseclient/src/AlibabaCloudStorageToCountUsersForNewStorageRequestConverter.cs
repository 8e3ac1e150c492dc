/*
 * Builds the count-users request for an Alibaba Cloud storage. It copies the storage's credentials
 * and source into the nested credential and source messages, then places both in the request's
 * AlibabaCloudStorage branch along with the storage's name and vendor type.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class AlibabaCloudStorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            // Both property reads cast the storage to AlibabaCloudStorage, so a storage of any
            // other subtype throws InvalidCastException here.
            var alibabaCloudCredentials = ((jalridex.mdcs.models.AlibabaCloudStorage)storage).StorageCredentials;
            var alibabaCloudCredentialsMessage = new CountUsersForNewStorageRequest.Types.AlibabaCloudCredentialsMessage
            {
                Endpoint = alibabaCloudCredentials.Endpoint,
                AccessKeyId = alibabaCloudCredentials.AccessKeyId,
                AccessKeySecret = alibabaCloudCredentials.AccessKeySecret,
            };

            var alibabaCloudSource = ((jalridex.mdcs.models.AlibabaCloudStorage)storage).Source;
            // Only FolderLocation falls back to an empty string. A null folder is sent as "" and
            // "docs" stays "docs", while BucketName and the three credential values are copied
            // unchanged.
            var alibabaCloudSourceMessage = new CountUsersForNewStorageRequest.Types.AlibabaCloudSourceMessage
            {
                BucketName = alibabaCloudSource.BucketName,
                FolderLocation = alibabaCloudSource.FolderLocation ?? String.Empty,
            };

            // The vendor type is cast by its underlying number, so the model's vendor enum and
            // StorageVendorTypeMessage must keep matching values. C# does not check that number on
            // an enum cast.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                AlibabaCloudStorage = new CountUsersForNewStorageRequest.Types.AlibabaCloudStorageMessage
                {
                    AlibabaCloudSource = alibabaCloudSourceMessage,
                    AlibabaCloudCredentials = alibabaCloudCredentialsMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
