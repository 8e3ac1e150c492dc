/*
 * Checks that Azure Files settings lead to a usable share and folder, and reports the outcome as a
 * StorageValidationRpcResponse. The checks run in order: the share exists, then the configured
 * folder (or the root when it is blank) exists, then a first listing page can be read. The first
 * check that fails decides the response key and message. An exception inside the try is logged
 * with the storage details and share name and turned into the generic failure response.
 */
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;
using jalridex.mdcs.common;
using jalridex.mdss.azurefiles;
using Serilog;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal sealed class TestStorageConnectionService : ITestStorageConnectionService
    {
        private readonly IAzureFilesClientFactory _azureFilesClientFactory;

        public TestStorageConnectionService(IAzureFilesClientFactory azureFilesClientFactory)
        {
            _azureFilesClientFactory = azureFilesClientFactory ?? throw new ArgumentNullException(nameof(azureFilesClientFactory));
        }

        public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
        {
            // Cancellation noticed here throws to the caller, whereas a cancellation during the
            // calls inside the try is caught and reported as a failed test.
            cancellationToken.ThrowIfCancellationRequested();

            // The cast is outside the try, so a message of another storage type throws
            // InvalidCastException to the caller instead of producing a failure response.
            var azureFilesStorageMessage = (AzureFilesStorageMessage)storageMessage;
            try
            {
                ShareClient shareClient = _azureFilesClientFactory.CreateShareClient(azureFilesStorageMessage.AzureFilesCredentials, cancellationToken);

                // A missing share gets the generic failure key, while a missing folder below gets
                // its own key, so clients can tell the two cases apart.
                if (!await shareClient.ExistsAsync(cancellationToken).ConfigureAwait(false))
                {
                    return new StorageValidationRpcResponse
                    {
                        Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
                        ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
                        ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid",
                    };
                }
                string folderLocation = azureFilesStorageMessage.AzureFilesSource.FolderLocation;
                ShareDirectoryClient directoryClient = string.IsNullOrWhiteSpace(folderLocation) ? shareClient.GetRootDirectoryClient() : shareClient.GetDirectoryClient(folderLocation);

                if (!await directoryClient.ExistsAsync(cancellationToken).ConfigureAwait(false))
                {
                    return new StorageValidationRpcResponse
                    {
                        Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
                        ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED_THE_FOLDER_LOCATION_DOES_NOT_EXIST",
                        ResponseMessage = "The specified folder location does not exist",
                    };
                }

                // Only the first page is requested, with a size hint of 5. Success depends on
                // whether a page arrives; the page's contents are never inspected.
                if (await directoryClient.GetFilesAndDirectoriesAsync(new ShareDirectoryGetFilesAndDirectoriesOptions { Traits = ShareFileTraits.All }, cancellationToken).AsPages(pageSizeHint: 5)
                        .ConfigureAwait(false)
                        .WithCancellation(cancellationToken)
                        .GetAsyncEnumerator()
                        .MoveNextAsync())
                {
                    return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
                }

                // Reached when the listing delivers no page at all.
                return new StorageValidationRpcResponse
                {
                    Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
                    ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
                    ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid",
                };
            }
            catch (Exception e)
            {
                // The share name is appended after the template's own data objects, so it fills
                // the {shareName} placeholder that ends the message.
                TemplateLog storageLog = storageMessage.GetLogInfo();
                Log.Error(e, "Unable to test storage " + storageLog.Template + " with share name {shareName}",
                    storageLog.DataObjects.Append(azureFilesStorageMessage.AzureFilesCredentials.ShareName).ToArray());

                const string responseKey = "REST_API_MSG_TEST_STORAGE_FAILED";
                const string responseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid";
                // Builds the same response shape as the inline failure responses above, with the
                // key and message passed in explicitly.
                return TestStorageFailedResponse(responseKey, responseMessage);
            }
        }

        /// <summary>
        /// The default arguments equal the generic failure key and message, so calling this with no
        /// arguments gives the same response as the catch block's explicit values.
        /// </summary>
        private static StorageValidationRpcResponse TestStorageFailedResponse(string responseKey = "REST_API_MSG_TEST_STORAGE_FAILED", string responseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid")
        {
            return new StorageValidationRpcResponse
            {
                Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
                ResponseKey = responseKey,
                ResponseMessage = responseMessage,
            };
        }
    }
}
