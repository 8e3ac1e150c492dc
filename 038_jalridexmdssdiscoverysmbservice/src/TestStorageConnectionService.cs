/*
 * TestConnection casts to SmbStorageMessage, opens a discovery client with the storage's gRPC
 * credentials and source, and asks it to test the share. Success needs TestShare to return true.
 * False and any non-cancellation exception both end in the same failure response, and the
 * exception is only logged.
 */
using jalridex.mdss.grpc.client;
using Serilog;

namespace jalridex.mdss.discovery.smb.service;

/// <summary>
/// A storage passes when the agent can open its share path with its credentials.
/// </summary>
internal sealed class TestStorageConnectionService : ITestStorageConnectionService
{
    private readonly IGrpcClientFactory _clientFactory;

    public TestStorageConnectionService(IGrpcClientFactory clientFactory)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
    }

    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The cast sits outside the try, so a non-SMB storage throws InvalidCastException to the
        // caller instead of being reported as a failed test.
        var smbStorage = (SmbStorageMessage)storageMessage;
        try
        {
            // await using disposes the client on every path, including the early success return
            // and thrown errors.
            await using var client = _clientFactory.CreateGrpcDiscoveryClient(smbStorage.GrpcCredentials, smbStorage.GrpcSource);
            if (await client.TestShare(cancellationToken).ConfigureAwait(false))
            {
                return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            var logInformation = storageMessage.GetLogInfo();
            Log.Error(e, $"Connection test of SMB storage {logInformation.Template} failed.", logInformation.DataObjects);
        }

        return new StorageValidationRpcResponse
        {
            Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
            ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
            ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid"
        };
    }
}
