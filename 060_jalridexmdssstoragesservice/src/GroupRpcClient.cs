/*
 * RPC response shapes for group operations, each deriving from RpcResponse. Add and update return
 * the group as a GroupDto, and queries return raw JsonElement values as a list or a single
 * element. Delete and import add nothing to the base response.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddGroupRpcResponse : RpcResponse
{
    public GroupDto? Group { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class DeleteGroupRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class GroupDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }

    public JsonElement? Content { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
public sealed class ImportGroupRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class UpdateGroupRpcResponse : RpcResponse
{
    /// <summary>
    /// Update returns the whole updated group, whereas the account update response returns only an
    /// id.
    /// </summary>
    public GroupDto? UpdatedGroup { get; set; }
}
