using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The response for deleting empty folders.
/// </summary>
public sealed class DeleteEmptyFoldersRpcResponse : RpcResponse
{
    /// <summary>
    /// The list of folders that were successfully deleted
    /// </summary>
    public IEnumerable<string>? SuccessfullyDeletedFolders { get; set; }
}
