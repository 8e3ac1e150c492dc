/*
 * Stored reset token of a user. It is fixed once created, since every field is init-only, and
 * holds its secure token and a validity window from StartValidityTime to EndValidityTime.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class ResetToken : IMultiTenant
{
    public required string Id { get; init; }
    public required string UserId { get; init; }
    public required string SecureToken { get; init; }
    public DateTime StartValidityTime { get; init; }
    public DateTime EndValidityTime { get; init; }
    public string? TenantId { get; init; }
}
