/*
 * Turns an update request for one of five storage kinds into the matching amend request, copying
 * its StorageParameters and attaching the storage record it is given. The switch expression
 * dispatches on the runtime type of the request. A request of any other type, or null, falls to
 * the discard arm and throws ArgumentOutOfRangeException.
 */
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class AmendExistingStorageCommandRequestConverter
    {
        /// <summary>
        /// existingStorage is attached unchanged in every arm. Adding a storage kind needs a new
        /// arm here and in StorageTypeValidatorFactory, which switches on the same five update
        /// request types.
        /// </summary>
        public static AmendExistingStorageCommandRequest Convert(UpdateStorageCommandRequest request, Storage existingStorage) =>
            request switch
            {
                UpdateAwsStorageCommandRequest awsRequest =>
                    new AmendExistingAwsStorageCommandRequest
                    {
                        StorageParameters = awsRequest.StorageParameters,
                        ExistingStorage = existingStorage,
                    },
                UpdateAzureBlobStorageCommandRequest azureBlobRequest =>
                    new AmendExistingAzureBlobStorageCommandRequest
                    {
                        StorageParameters = azureBlobRequest.StorageParameters,
                        ExistingStorage = existingStorage,
                    },
                UpdateBoxStorageCommandRequest boxRequest =>
                    new AmendExistingBoxStorageCommandRequest
                    {
                        StorageParameters = boxRequest.StorageParameters,
                        ExistingStorage = existingStorage
                    },
                UpdateOneDriveStorageCommandRequest oneDriveRequest =>
                    new AmendExistingOneDriveStorageCommandRequest
                    {
                        StorageParameters = oneDriveRequest.StorageParameters,
                        ExistingStorage = existingStorage
                    },
                UpdateSmbStorageCommandRequest smbRequest =>
                    new AmendExistingSmbStorageCommandRequest
                    {
                        StorageParameters = smbRequest.StorageParameters,
                        ExistingStorage = existingStorage
                    },
                _ => throw new ArgumentOutOfRangeException(nameof(request))
            };
    }
}
