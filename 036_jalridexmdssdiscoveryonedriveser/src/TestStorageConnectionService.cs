/*
 * TestConnection turns a OneDrive storage's settings into a pass or fail response. It checks the
 * credentials' permissions first and, only if that holds and a group is named, looks the group up
 * by filter. Any non-cancellation error is logged and falls through to the same failure response
 * as a failed check, so the caller never sees the exception.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using Serilog;

namespace jalridex.mdss.discovery.onedrive.service;

/// <summary>
/// Proves that the app credentials get a token and may read users, groups and sites, and that the storage's group
/// (when it names one) exists.
/// </summary>
internal sealed class TestStorageConnectionService(IGraphServiceClientFactory graphServiceClientFactory, IGroupsRequestsFactory groupsRequestsFactory)
    : ITestStorageConnectionService
{
    public async Task<StorageValidationRpcResponse> TestConnection(StorageMessage storageMessage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var oneDriveStorageMessage = (OneDriveStorageMessage)storageMessage;
        try
        {
            var credentials = oneDriveStorageMessage.OneDriveStorageCredentials.ToOneDriveCredentials();
            var group = oneDriveStorageMessage.OneDriveStorageSource?.Group;
            // && short-circuits, so the group query is never sent when the permission check fails.
            // A blank or missing group passes without any query.
            if (await graphServiceClientFactory.ValidateStoragePermissions(credentials, cancellationToken).ConfigureAwait(false) &&
                (string.IsNullOrWhiteSpace(group) || (await groupsRequestsFactory.GetGroupsByFilter(credentials, group).Execute(cancellationToken).ConfigureAwait(false))
                    .Any(g => string.Equals(group, g.DisplayName, StringComparison.CurrentCultureIgnoreCase))))
            {
                return new StorageValidationRpcResponse { Result = StorageValidationRpcResponse.ResultType.Success };
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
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
