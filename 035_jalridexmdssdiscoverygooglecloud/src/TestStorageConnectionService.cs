/*
 * Tests a Google Cloud storage with its credentials in two steps: first by fetching the bucket,
 * then by reading one page of at most one object under the folder location. Either call failing,
 * or failing to build the client, yields the fixed failure response.
 */
using Google.Cloud.Storage.V1;
using jalridex.mdcs.common;
using jalridex.mdss.googlecloud;
using Serilog;

namespace jalridex.mdss.discovery.googlecloud.service;

/// <summary>
/// Proves that the credentials reach the bucket and may list the storage's folder.
/// </summary>
internal sealed class TestStorageConnectionService(IGoogleCloudClientFactory clientFactory) : ITestStorageConnectionService
{
    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The cast is outside the try block, so a storage of another type throws instead of
        // returning the failed response.
        var googleStorageMessage = (GoogleCloudStorageMessage)storageMessage;
        try
        {
            // The client is disposed when the try block ends, whether the test passes or fails.
            using var client = await clientFactory.CreateGoogleCloudClient(googleStorageMessage.GoogleCloudStorageCredentials, cancellationToken).ConfigureAwait(false);
            var source = googleStorageMessage.GoogleCloudStorageSource;
            // The bucket fetch runs first, so a missing or unreachable bucket fails before any
            // listing.
            await client.GetBucketAsync(source.BucketName, cancellationToken: cancellationToken).ConfigureAwait(false);
            // FolderLocation is used as the prefix as given. An empty page still passes, and the
            // token here is given only to ReadPageAsync.
            await client.ListObjectsAsync(source.BucketName, source.FolderLocation, new ListObjectsOptions { PageSize = 1 })
                .ReadPageAsync(1, cancellationToken).ConfigureAwait(false);
            return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Cancellation is excluded by the catch filter, so it propagates to the caller.
            TemplateLog storageLog = storageMessage.GetLogInfo();
            Log.Error(e, "Unable to test storage " + storageLog.Template, storageLog.DataObjects);
            return new StorageValidationRpcResponse
            {
                Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
                ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
                ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid",
            };
        }
    }
}
