using jalridex.mdcs.box;
using Serilog;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// A storage passes when an admin client can be made from its credentials and its users listed, at least one.
/// </summary>
internal sealed class TestStorageConnectionService : ITestStorageConnectionService
{
    private readonly IBoxClientFactory _clientFactory;
    private readonly IBoxValidatorFactory _boxValidatorFactory;

    public TestStorageConnectionService(IBoxClientFactory clientFactory, IBoxValidatorFactory boxValidatorFactory)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _boxValidatorFactory = boxValidatorFactory ?? throw new ArgumentNullException(nameof(boxValidatorFactory));
    }

    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var boxStorageMessage = (BoxStorageMessage)storageMessage;
        try
        {
            var adminClient = await _clientFactory.CreateAdminClient(boxStorageMessage.BoxStorageCredentials, cancellationToken).ConfigureAwait(false);
            if ((await _boxValidatorFactory.CreateBoxValidator(boxStorageMessage).GetUsers(adminClient, cancellationToken).ConfigureAwait(false)).Any())
            {
                return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            var storageInfo = storageMessage.GetLogInfo();
            Log.Error(exception, $"Connection test of Box storage {storageInfo.Template} failed.", storageInfo.DataObjects);
        }

        return new StorageValidationRpcResponse
        {
            Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
            ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
            ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid"
        };
    }
}
