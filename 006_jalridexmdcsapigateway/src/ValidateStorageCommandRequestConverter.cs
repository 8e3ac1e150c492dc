/*
 * Turns the response of a create or amend step into the validation request for the same storage
 * kind, carrying the response's Storage across unchanged. There are two Convert overloads, one per
 * response family, and each switches on the runtime type of the response. The chosen request type
 * determines which Validate handler runs, and that handler's cast of Storage succeeds only if the
 * storage is of that kind. Null or an unlisted response type throws ArgumentOutOfRangeException.
 */
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class ValidateStorageCommandRequestConverter
    {
        /// <summary>
        /// Arms use type patterns without a variable and read Storage from the base response.
        /// CreateBlobStorageCommandResponse is the Azure Blob arm.
        /// </summary>
        public static ValidateStorageCommandRequest Convert(CreateStorageCommandResponse response) =>
            response switch
            {
                CreateAwsStorageCommandResponse =>
                    new ValidateAwsStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                CreateBlobStorageCommandResponse =>
                    new ValidateAzureBlobStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                CreateBoxStorageCommandResponse =>
                    new ValidateBoxStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                CreateOneDriveStorageCommandResponse =>
                    new ValidateOneDriveStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                CreateSmbStorageCommandResponse =>
                    new ValidateSmbStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                _ => throw new ArgumentOutOfRangeException(nameof(response))
            };

        /// <summary>
        /// Same mapping for amend responses: an amended storage yields the same request type, and
        /// so reaches the same handler, as a created one of that kind. A new storage kind needs an
        /// arm in both overloads.
        /// </summary>
        public static ValidateStorageCommandRequest Convert(AmendExistingStorageCommandResponse response) =>
            response switch
            {
                AmendExistingAwsStorageCommandResponse =>
                    new ValidateAwsStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                AmendExistingAzureBlobStorageCommandResponse =>
                    new ValidateAzureBlobStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                AmendExistingBoxStorageCommandResponse =>
                    new ValidateBoxStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                AmendExistingOneDriveStorageCommandResponse =>
                    new ValidateOneDriveStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                AmendExistingSmbStorageCommandResponse =>
                    new ValidateSmbStorageCommandRequest
                    {
                        Storage = response.Storage
                    },
                _ => throw new ArgumentOutOfRangeException(nameof(response))
            };
    }
}
