/*
 * Declares serializable request and response shapes for storage records: id lookups, generic
 * database queries with raw JSON payloads, update notices and partition validation.
 * StorageDbQueryEvent carries a DbQueryType with optional JSON content. StorageDbQueryRpcResponse
 * has room for a single JSON element and for a list of them.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
public sealed class GetStorageByIdRequest
{
    public GetStorageByIdRequest(string storageId)
    {
        // Null is rejected only here at construction; the public setter below performs no check.
        StorageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
    }

    public string StorageId { get; set; }
}

[Serializable]
public sealed class StorageDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
}

[Serializable]
public sealed class StorageDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement> ListContent { get; set; }
    /// <summary>
    /// Not nullable, so when unset it holds default(JsonElement), whose ValueKind is Undefined;
    /// check ValueKind before reading it.
    /// </summary>
    public JsonElement Content { get; set; }
}

[Serializable]
public sealed class CountResult
{
    public long Count { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
public sealed class StorageUpdatedEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
    public required NewStorage Storage { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class ValidateStoragePartitionEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
    public string StoragePartition { get; set; }
    public required IList<string> ExistingStoragePartitions { get; init; }
    public required StorageProtocolType ProtocolType { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class ValidateStoragePartitionRpcResponse : RpcResponse
{
    /// <summary>
    /// Defaults to false, so a response built without setting it reports invalid.
    /// </summary>
    public bool IsValid { get; set; }
}
