using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal static class AuthTokenExtensions
{
    // Receive a small buffer in token expiration validations
    // because of possible latency in network connections
    private const int NetworkLatencyTokenBuffer = 1;

    /// <summary>
    /// Gives a one-minute grace, so a token with Expires at 10:00 counts as expired from 10:01.
    /// Expires must be in UTC to compare with UtcNow.
    /// </summary>
    public static bool IsTokenExpired(this AuthToken authToken)
        => authToken.Expires.AddMinutes(NetworkLatencyTokenBuffer) <= DateTime.UtcNow;
}
