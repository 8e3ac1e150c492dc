/*
 * Tests a Box storage by building an admin client, listing the users chosen by the storage's
 * validator, and checking that the configured folder path is found for every one of them through a
 * per-user client. Exceptions are logged, and both an exception and a failed check end in the same
 * fixed failure response.
 */
using Box.V2.Models;
using jalridex.mdcs.box;
using Serilog;

namespace jalridex.mdss.discovery.box.service;

/// <summary>
/// A storage passes when an admin client can be made from its credentials and its users listed, at least one, and
/// a configured folder path is found for each of them (as discovery and 008's Box crawler need it).
/// </summary>
internal sealed class TestStorageConnectionService : ITestStorageConnectionService
{
    private readonly IBoxClientFactory _clientFactory;
    private readonly IBoxValidatorFactory _boxValidatorFactory;
    private readonly IBoxRequestsFactory _boxRequestsFactory;

    public TestStorageConnectionService(IBoxClientFactory clientFactory, IBoxValidatorFactory boxValidatorFactory, IBoxRequestsFactory boxRequestsFactory)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _boxValidatorFactory = boxValidatorFactory ?? throw new ArgumentNullException(nameof(boxValidatorFactory));
        _boxRequestsFactory = boxRequestsFactory ?? throw new ArgumentNullException(nameof(boxRequestsFactory));
    }

    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The cast is outside the try block, so a storage of another type throws instead of
        // returning the failed response.
        var boxStorageMessage = (BoxStorageMessage)storageMessage;
        try
        {
            var adminClient = await _clientFactory.CreateAdminClient(boxStorageMessage.BoxStorageCredentials, cancellationToken).ConfigureAwait(false);
            // The users are materialised once, because GetUsers may return a lazy filter and they
            // are read both by Any and by the folder check.
            var users = (await _boxValidatorFactory.CreateBoxValidator(boxStorageMessage).GetUsers(adminClient, cancellationToken).ConfigureAwait(false)).ToList();
            // With no users the check fails without any folder lookups. A failed check leaves the
            // try block without a log line and reaches the shared failure response below.
            if (users.Any() && await ConfiguredFolderFound(adminClient, boxStorageMessage, users, cancellationToken).ConfigureAwait(false))
            {
                return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            var storageInfo = storageMessage.GetLogInfo();
            // Only exceptions are logged; a test that fails on no users or a missing folder
            // produces no log entry.
            Log.Error(exception, $"Connection test of Box storage {storageInfo.Template} failed.", storageInfo.DataObjects);
        }

        return new StorageValidationRpcResponse
        {
            Result = StorageValidationRpcResponse.ResultType.FailedToTestStorage,
            ResponseKey = "REST_API_MSG_TEST_STORAGE_FAILED",
            ResponseMessage = "Testing connection to storage has failed. Please make sure data you have entered is valid"
        };
    }

    private async Task<bool> ConfiguredFolderFound(IBoxClient adminClient, BoxStorageMessage boxStorageMessage, IEnumerable<BoxUser> users, CancellationToken cancellationToken)
    {
        // With no folder path configured there is nothing to find, so the test passes as soon as a
        // user exists.
        if (string.IsNullOrWhiteSpace(boxStorageMessage.BoxStorageSource.FolderPath))
        {
            return true;
        }

        // Users are checked one after another, each with its own user client. Example: with three
        // users where the second lacks the folder, the result is false and the third is never
        // checked.
        foreach (var user in users)
        {
            var userClient = await _clientFactory.CreateUserClient(user.Id, adminClient, cancellationToken).ConfigureAwait(false);
            // A null result from the folder lookup means the path is not visible to this user.
            if (await _boxRequestsFactory.CreateBoxItemsRequests().GetBoxStorageConfiguredFolder(userClient, boxStorageMessage.BoxStorageSource.FolderPath, cancellationToken).ConfigureAwait(false) is null)
            {
                return false;
            }
        }

        return true;
    }
}
