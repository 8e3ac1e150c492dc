/*
 * Declares event-bus requests for adding, deleting, fetching and updating stored refresh tokens,
 * with a reply type for each. Requests extend EventBusInternalMessage and replies extend
 * RpcResponse, inheriting its Result, ResponseKey and ResponseMessage fields. The delete reply
 * also provides a factory for its standard failure reply.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

#region Requests

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class AddRefreshTokenRpcEvent : EventBusInternalMessage
{
    public required AuthTokenDto AuthToken { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class AddRefreshTokenRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class DeleteRefreshTokenRpcEvent : EventBusInternalMessage
{
    public required DeleteRefreshTokenQueryType Type { get; set; }
    /// <summary>
    /// Nullable. How it is read depends on the delete query type in Type.
    /// </summary>
    public string? Input { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class DeleteRefreshTokenRpcResponse : RpcResponse
{
    /// <summary>
    /// Builds a reply with Result set to Error and a fixed message key and text. DeletedCount stays
    /// null in this reply.
    /// </summary>
    internal static DeleteRefreshTokenRpcResponse CreateDeleteFailedResponse()
    {
        return new()
        {
            Result = ResultType.Error,
            ResponseKey = "REST_API_MSG_DELETE_REFRESH_TOKEN_FAILED",
            ResponseMessage = "Failed to remove refresh tokens"
        };
    }

    /// <summary>
    /// Nullable, so a failure reply can leave the count unset rather than report zero.
    /// </summary>
    public long? DeletedCount { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class GetRefreshTokenRpcEvent : EventBusInternalMessage
{
    public required string Input { get; set; }
    public required RefreshTokensQueryType QueryType { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class GetRefreshTokenRpcResponse : RpcResponse
{
    public AuthTokenDto? RefreshToken { get; set; }
    /// <summary>
    /// A single-token slot and a list slot sit side by side to serve the different query types.
    /// </summary>
    public IEnumerable<AuthTokenDto>? AuthTokens { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class UpdateRefreshTokenRpcEvent : EventBusInternalMessage
{
    public required string RefreshTokenId { get; set; }
    /// <summary>
    /// Nullable, so an update can be sent without a new expiry time.
    /// </summary>
    public DateTime? ExpirationTime { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class UpdateRefreshTokenRpcResponse : RpcResponse
{
}
#endregion
