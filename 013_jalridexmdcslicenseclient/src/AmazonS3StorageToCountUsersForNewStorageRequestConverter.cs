/*
 * Builds the count-users request for the AwsSdk protocol, filling the request's AmazonS3Storage
 * branch with credential and source messages. The factory sends every storage whose protocol type
 * is AwsSdk here, whatever its vendor. The vendor type written into the request is still the
 * storage's own, so different vendors sharing this protocol stay distinguishable to the service.
 */
using System;

namespace jalridex.mdcs.license.client
{
    internal sealed class AmazonS3StorageToCountUsersForNewStorageRequestConverter : IStorageToCountUsersForNewStorageRequestConverter
    {
        /// <summary>
        /// Unlike its sibling converters, this casts the credentials and source objects rather than
        /// the storage. They must be AmazonS3Credentials and AmazonS3Source whatever the storage
        /// subtype, or the cast throws InvalidCastException.
        /// </summary>
        public CountUsersForNewStorageRequest Convert(jalridex.mdcs.models.Storage storage)
        {
            var amazonSdkCredentials = (jalridex.mdcs.models.AmazonS3Credentials)storage.StorageCredentials;
            // ServiceUrl and RegionEndpoint become empty strings when null. SecretAccessKey and
            // AccessKeyId are copied unchanged.
            var amazonCredentialsMessage = new CountUsersForNewStorageRequest.Types.AmazonCredentialsMessage
            {
                SecretAccessKey = amazonSdkCredentials.SecretAccessKey,
                ServiceUrl = amazonSdkCredentials.ServiceUrl ?? String.Empty,
                RegionEndpoint = amazonSdkCredentials.RegionEndpoint ?? String.Empty,
                AccessKeyId = amazonSdkCredentials.AccessKeyId,
            };

            var amazonS3Source = (jalridex.mdcs.models.AmazonS3Source)storage.Source;
            // A null FolderLocation is sent as "", and BucketName is passed through as it is.
            var amazonSourceMessage = new CountUsersForNewStorageRequest.Types.AmazonSourceMessage
            {
                FolderLocation = amazonS3Source.FolderLocation ?? String.Empty,
                BucketName = amazonS3Source.BucketName,
            };

            // Name defaults to empty, and the vendor enum is cast by number, as in the other
            // converters, so both enums must keep the same values.
            var countUsersRequest = new CountUsersForNewStorageRequest
            {
                AmazonS3Storage = new CountUsersForNewStorageRequest.Types.AmazonStorageMessage
                {
                    AmazonS3Souce = amazonSourceMessage,
                    AmazonCredentials = amazonCredentialsMessage
                },
                Name = storage.Name ?? String.Empty,
                StorageVendorType = (StorageVendorTypeMessage)storage.StorageType.VendorType
            };

            return countUsersRequest;
        }
    }
}
