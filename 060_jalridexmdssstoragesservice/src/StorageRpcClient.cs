/*
 * RPC response shapes for storage operations, all deriving from RpcResponse except CountResult.
 * Add, update and import return storage data or ids as strings. Query responses return raw
 * JsonElement values, and the enumeration responses return source names or content elements.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AddStorageRpcResponse : RpcResponse
{
    /// <summary>
    /// The added storage comes back as a string, not a DTO, and the receiver interprets it.
    /// </summary>
    public string? Storage { get; set; }

    /// <summary>
    /// The add and import responses both carry a nullable IsFirstStorage flag, so an unset flag
    /// stays null rather than false.
    /// </summary>
    public bool? IsFirstStorage { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class DeleteStorageRpcResponse : RpcResponse
{
}

[Serializable]
public sealed class EnumerateAccountSourcesRequestRpcResponse : RpcResponse
{
    public IEnumerable<string>? Sources { get; set; }
}

[Serializable]
public sealed class EnumerateStorageContentRequestRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class ImportStorageRpcResponse : RpcResponse
{
    public string? ImportedStorageId { get; set; }
    public bool? IsFirstStorage { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class StorageDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }

    public JsonElement? Content { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class CountResult
{
    public long Count { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class UpdateStorageRpcResponse : RpcResponse
{
    public string? UpdatedStorage { get; set; }

    /// <summary>
    /// Update returns both the new and the previous storage, each as a string.
    /// </summary>
    public string? OldStorage { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class ValidateStoragePartitionRpcResponse : RpcResponse
{
    /// <summary>
    /// IsValid is a plain bool, so a response that never sets it reads as false.
    /// </summary>
    public bool IsValid { get; set; }
}
