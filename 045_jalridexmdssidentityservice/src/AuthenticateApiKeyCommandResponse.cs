/*
 * Result of API key authentication: the resolved user and the claims built for it, or just the
 * inherited error fields.
 */
using jalridex.mdss.singlesignon;
using System.Diagnostics.CodeAnalysis;
using System.Security.Claims;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AuthenticateApiKeyCommandResponse : HandlerResponse
{
    /// <summary>
    /// Set only on success; on error responses it stays null despite the non-nullable type.
    /// </summary>
    public AuthenticatedUserDto User { get; set; } = null!;
    /// <summary>
    /// Defaults to an empty array, so callers can enumerate claims on error responses without a
    /// null check.
    /// </summary>
    public IEnumerable<Claim> Claims { get; set; } = Array.Empty<Claim>();
}
