/*
 * Declares the event-bus messages for adding, updating, deleting and fetching API keys, and the
 * RPC reply for each. Requests derive from EventBusInternalMessage and replies from RpcResponse,
 * which supplies the shared result fields, so the replies add only key data. The single and
 * multiple lookups share the same pair of fields, a query type and a string value, and the query
 * type selects how the value is read.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

#region Requests

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class AddApiKeyRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Carries the creation payload as an AddApiKeyDto. The matching reply returns the stored key
    /// as an ApiKeyDto instead.
    /// </summary>
    public required AddApiKeyDto ApiKey { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class DeleteApiKeyRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// The key id travels as a string, not a Guid.
    /// </summary>
    public required string ApiKeyId { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class GetApiKeyRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// QueryType decides which field Value is matched against. Value is always a string, whatever
    /// the query type.
    /// </summary>
    public required ApiKeyQueryType QueryType { get; set; }
    public required string Value { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class GetApiKeysRpcEvent : EventBusInternalMessage
{
    public required ApiKeyQueryType QueryType { get; set; }
    public required string Value { get; set; }
}

#endregion

#region Responses

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class AddApiKeyRpcResponse : RpcResponse
{
    public ApiKeyDto? AddedApiKey { get; set; }
}

/// <summary>
/// Has no fields of its own. Success or failure is reported only through the inherited RpcResponse
/// members.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class DeleteApiKeyRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class GetApiKeyRpcResponse : RpcResponse
{
    public ApiKeyDto? ApiKey { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class GetApiKeysRpcResponse : RpcResponse
{
    public IEnumerable<ApiKeyDto>? ApiKeys { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class UpdateApiKeyRpcResponse : RpcResponse
{
    public ApiKeyDto? UpdatedApiKey { get; set; }
}

/// <summary>
/// Declared among the responses although it is a request. It pairs the target key id with an
/// UpdateApiKeyDto that holds the changes.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class UpdateApiKeyRpcEvent : EventBusInternalMessage
{
    public required string ApiKeyId { get; set; }
    public required UpdateApiKeyDto ApiKey { get; set; }
}

#endregion
