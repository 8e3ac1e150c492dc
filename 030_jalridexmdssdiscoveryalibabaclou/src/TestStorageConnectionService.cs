/*
 * Tests an OSS storage in these steps: a client is built from its credentials, the bucket must
 * exist, and a listing of at most one key under the folder prefix must succeed. Any failure,
 * including a missing bucket, gives FailedToTestStorage.
 */
using Aliyun.OSS;
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using Serilog;

namespace jalridex.mdss.discovery.alibabacloud.service;

/// <summary>
/// Proves that the access key reaches the bucket and may list the storage's folder.
/// </summary>
internal sealed class TestStorageConnectionService(IAlibabaCloudClientFactory alibabaCloudClientFactory) : ITestStorageConnectionService
{
    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once up front; the OSS calls below are not given the token.
        cancellationToken.ThrowIfCancellationRequested();
        // The cast sits outside the try, so another message type throws InvalidCastException
        // instead of returning a failure response.
        var alibabaStorageMessage = (AlibabaCloudStorageMessage)storageMessage;
        try
        {
            var client = await alibabaCloudClientFactory.CreateAlibabaCloudClient(alibabaStorageMessage.AlibabaCloudCredentials).ConfigureAwait(false);
            var source = alibabaStorageMessage.AlibabaCloudSource;
            // A missing bucket throws nothing but falls through to the same failure response as an
            // exception.
            if (client.DoesBucketExist(source.BucketName))
            {
                // The listing's result is discarded; it only has to succeed, which shows the key
                // may list that prefix. MaxKeys = 1 keeps it small.
                client.ListObjects(new ListObjectsRequest(source.BucketName) { Prefix = source.FolderLocation, MaxKeys = 1 });
                return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
            }
        }
        catch (Exception e)
        {
            TemplateLog storageLog = storageMessage.GetLogInfo();
            Log.Error(e, "Unable to test storage " + storageLog.Template, storageLog.DataObjects);
        }

        return new StorageValidationRpcResponse
        {
            Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
            ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
            ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid",
        };
    }
}
