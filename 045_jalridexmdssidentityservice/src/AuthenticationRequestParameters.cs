/*
 * Declares messages for authenticating a token of a given type and for exchanging an access and
 * refresh token pair, plus the RPC reply for each. Unlike the other message types, these classes
 * are not sealed.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

#region Requests

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
class AuthenticateRequestEvent : EventBusInternalMessage
{
    public required string Token { get; set; }
    public required RequestAuthenticationTypeDto AuthType { get; set; }
    /// <summary>
    /// Defaults to false when the sender leaves it unset.
    /// </summary>
    public bool ShouldExtendSession { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
class RefreshAccessTokenEvent : EventBusInternalMessage
{
    public required string AccessToken { get; init; }
    public required string RefreshToken { get; init; }
}

#endregion

#region Responses

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
class AuthenticateRequestRpcResponse : RpcResponse
{
    public AuthenticatedUserDto? User { get; set; }
    /// <summary>
    /// Starts as an empty list, so consumers can enumerate claims without a null check even when
    /// User is null.
    /// </summary>
    public List<ClaimDto> Claims { get; set; } = [];
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
class RefreshAccessTokenRpcResponse : RpcResponse
{
    public string? AccessToken { get; set; }
    /// <summary>
    /// The expiry times are non-nullable DateTime values, so they default to DateTime.MinValue when
    /// left unset, while both token strings may be null.
    /// </summary>
    public DateTime AccessTokenExpiryTime { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime RefreshTokenExpiryTime { get; set; }
}

#endregion
