/*
 * Tests an Azure Blob storage by requesting the first listing page of its container with the
 * stored credentials; the request reaching the service is the whole check.
 */
using jalridex.mdcs.azureblob;
using Serilog;

namespace jalridex.mdss.discovery.azureblob.service;

/// <summary>
/// Lists one page of the storage's container with its credentials; any failure fails the test.
/// </summary>
internal sealed class TestStorageConnectionService(IAzureBlobClientFactory azureBlobClientFactory) : ITestStorageConnectionService
{
    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The cast is outside the try block, so a storage of another type throws instead of
        // returning the failed response.
        var azureBlobStorage = (AzureBlobStorageMessage)storageMessage;
        try
        {
            // Building the container client is inside the try block, so failures there also give
            // the failed response.
            var containerClient = azureBlobClientFactory.GetBlobContainerClient(azureBlobStorage.AzureBlobCredentials, azureBlobStorage.AzureBlobSource.Container);
            // Only one page is requested, with a size hint of 1, and the loop breaks right away so
            // no further pages are fetched.
            await foreach (var _ in containerClient.GetBlobsAsync(cancellationToken: cancellationToken).AsPages(pageSizeHint: 1).WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                break;
            }

            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            var (storageInfoTemplate, storageInfoDataObjects) = storageMessage.GetLogInfo();
            Log.Error(e, $"Connection test failed for storage {storageInfoTemplate}", storageInfoDataObjects);
            return new StorageValidationRpcResponse
            {
                Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
                ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
                ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid"
            };
        }
    }
}
