/*
 * Result of AuthenticateJwtCommandHandler. Error responses set only the result, key and message,
 * so the user and token fields stay null and Claims stays an empty array.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;
using jalridex.mdss.singlesignon;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
internal sealed class AuthenticateJwtCommandResponse : HandlerResponse
{
    public AuthenticatedUserDto? User { get; set; }
    public string? AccessToken { get; set; }
    public DateTime? AccessTokenExpiryTime { get; set; }
    public string? RefreshToken { get; set; }
    internal DateTime? RefreshTokenExpiryTime { get; set; }
    public IEnumerable<Claim> Claims { get; set; } = Array.Empty<Claim>();
}
