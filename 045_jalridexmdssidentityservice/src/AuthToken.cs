/*
 * Stored token of a user, such as the session refresh token that AuthTokenHelper creates. It holds
 * the token's type, token string, UTC expiry and audit times, scoped by TenantId.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class AuthToken : IMultiTenant, IAuditable
{
    public required string Id { get; init; }
    public required string UserId { get; set; }
    public AuthTokenType TokenType { get; set; }
    public required string TokenString { get; set; }
    public DateTime Expires { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; init; }
}
