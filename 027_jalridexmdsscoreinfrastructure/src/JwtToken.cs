/*
 * Wraps a token string. ExpirationTime is recomputed on every read as the current UTC time plus
 * TokenExpiryHours.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class JwtToken
{
    public string Token { get; set; }

    public DateTime ExpirationTime => DateTime.UtcNow.AddHours(EnvironmentVariable.TokenExpiryHours);
}
