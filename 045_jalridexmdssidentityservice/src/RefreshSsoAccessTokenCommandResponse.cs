/*
 * Holds the outcome of an SSO token refresh: on success the new JWT and the unchanged refresh
 * token, each with its expiry time.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class RefreshSsoAccessTokenCommandResponse : HandlerResponse
{
    public string? AccessToken { get; set; }
    public DateTime AccessTokenExpiryTime { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime RefreshTokenExpiryTime { get; set; }
}
