/*
 * Declares event-bus requests and RPC replies for adding, deleting and fetching reset tokens. The
 * add and delete replies have no fields and report only through inherited RpcResponse members,
 * while the fetch reply carries the token found.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

#region Requests

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class AddResetTokenRpcEvent : EventBusInternalMessage
{
    public required ResetTokenDto ResetToken { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class AddResetTokenRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class DeleteResetTokenRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Deletion is keyed by user id, not by a token id.
    /// </summary>
    public required string UserId { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class DeleteResetTokenRpcResponse : RpcResponse
{
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed class GetResetTokenRpcEvent : EventBusInternalMessage
{
    public required string Input { get; set; }
    /// <summary>
    /// QueryType decides how Input is matched, and Input is always a string.
    /// </summary>
    public required ResetTokensQueryType QueryType { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed class GetResetTokenRpcResponse : RpcResponse
{
    public ResetTokenDto? ResetToken { get; init; }
}
#endregion
