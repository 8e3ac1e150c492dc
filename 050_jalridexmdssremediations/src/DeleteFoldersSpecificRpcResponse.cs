/*
 * Reply to a folder deletion request, listing the folders reported as deleted.
 */
using System.Collections.Generic;
using jalridex.mdss.eventbus.common;


namespace jalridex.mdss.remediations;

public sealed class DeleteFoldersSpecificRpcResponse : RpcResponse
{
    public IEnumerable<string> SuccessfullyDeletedFolders { get; set; }
}
