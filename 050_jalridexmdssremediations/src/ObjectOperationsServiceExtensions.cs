using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations;

/// <summary>
/// The workers' answer to the remediations service's delete_folders_specific_ request, over their own object operations.
/// </summary>
public static class ObjectOperationsServiceExtensions
{
    /// <summary>
    /// Deletes the listed folders that are empty and answers with the ones deleted.
    /// </summary>
    public static async Task<DeleteFoldersSpecificRpcResponse> DeleteFoldersSpecific(this IObjectOperationsService objectOperationsService,
        DeleteFoldersSpecificEvent deleteFoldersSpecificEvent, CancellationToken cancellationToken)
    {
        try
        {
            var (storage, account) = DeserializerDataHelper.DeserializeMessages<StorageMessage, AccountMessage>(deleteFoldersSpecificEvent.StorageMetadata, deleteFoldersSpecificEvent.AccountMetadata);
            var deleted = await objectOperationsService.DeleteEmptyFolders(new FolderDeleteInformation { Storage = storage, Account = account, FolderPaths = deleteFoldersSpecificEvent.FolderPaths }, cancellationToken).ConfigureAwait(false);
            return new DeleteFoldersSpecificRpcResponse { Result = RpcResponse.ResultType.Success, SuccessfullyDeletedFolders = deleted };
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to delete empty folders");
            return new DeleteFoldersSpecificRpcResponse { Result = RpcResponse.ResultType.Failed, SuccessfullyDeletedFolders = [] };
        }
    }
}
