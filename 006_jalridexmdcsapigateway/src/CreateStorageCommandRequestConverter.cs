/*
 * Maps each add request for one of five storage kinds to the matching create request, copying its
 * StorageParameters unchanged. The switch dispatches on the runtime type of the request. An
 * unlisted type or null reaches the discard arm and throws ArgumentOutOfRangeException.
 */
using System;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal static class CreateStorageCommandRequestConverter
    {
        /// <summary>
        /// Unlike the amend converter, no existing storage is attached, so the result carries
        /// parameters alone. Its arms line up with the create-response overload of
        /// ValidateStorageCommandRequestConverter, which handles the same five kinds.
        /// </summary>
        public static CreateStorageCommandRequest Convert(AddStorageCommandRequest request) =>
            request switch
            {
                AddAwsStorageCommandRequest awsRequest =>
                    new CreateAwsStorageCommandRequest
                    {
                        StorageParameters = awsRequest.StorageParameters
                    },
                AddAzureBlobStorageCommandRequest azureBlobRequest =>
                    new CreateAzureBlobStorageCommandRequest
                    {
                        StorageParameters = azureBlobRequest.StorageParameters
                    },
                AddBoxStorageCommandRequest boxRequest =>
                    new CreateBoxStorageCommandRequest
                    {
                        StorageParameters = boxRequest.StorageParameters
                    },
                AddOneDriveStorageCommandRequest oneDriveRequest =>
                    new CreateOneDriveStorageCommandRequest
                    {
                        StorageParameters = oneDriveRequest.StorageParameters
                    },
                AddSmbStorageCommandRequest smbRequest =>
                    new CreateSmbStorageCommandRequest
                    {
                        StorageParameters = smbRequest.StorageParameters
                    },
                _ => throw new ArgumentOutOfRangeException(nameof(request))
            };
    }
}
