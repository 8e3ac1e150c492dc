/*
 * Tests an Amazon S3 storage by sending one listing request limited to a single key. Only whether
 * the call succeeds matters; the response is discarded.
 */
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using Serilog;

namespace jalridex.mdss.discovery.amazonsdk.service;

/// <summary>
/// Lists one key of the storage's bucket and folder with its credentials; any failure fails the test.
/// </summary>
internal sealed class TestStorageConnectionService(IAmazonClientFactory amazonClientFactory) : ITestStorageConnectionService
{
    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The cast is outside the try block, so a storage of another type throws instead of
        // returning the failed response.
        var amazonStorageMessage = (AmazonSdkStorageMessage)storageMessage;
        try
        {
            // Client creation is inside the try block, so bad credentials found at that point also
            // give the failed response.
            using var amazonClient = amazonClientFactory.CreateAmazonS3Client(amazonStorageMessage.AmazonSdkCredentials, cancellationToken);
            await amazonClient.ListObjectsV2Async(new ListObjectsV2Request
            {
                BucketName = amazonStorageMessage.AmazonSdkSource.BucketName,
                Prefix = amazonStorageMessage.AmazonSdkSource.FolderLocation,
                MaxKeys = 1
            }, cancellationToken).ConfigureAwait(false);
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
