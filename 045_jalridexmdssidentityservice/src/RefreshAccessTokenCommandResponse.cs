/*
 * Result of a token refresh. The expiry times are non-nullable, so error responses carry
 * default(DateTime) for them.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class RefreshAccessTokenCommandResponse : HandlerResponse
{
    public string? AccessToken { get; set; }
    public DateTime AccessTokenExpiryTime { get; set; }
    public string? RefreshToken { get; set; }
    public DateTime RefreshTokenExpiryTime { get; set; }
}
