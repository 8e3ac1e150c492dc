/*
 * Single-token lookups fill RefreshToken and the expired-by-user query fills AuthTokens; the other
 * property stays null.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetRefreshTokenQueryResponse : HandlerResponse
{
    public AuthTokenDto? RefreshToken { get; set; }
    public IEnumerable<AuthTokenDto>? AuthTokens { get; set; }
}
