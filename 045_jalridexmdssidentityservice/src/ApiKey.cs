/*
 * Stored API key of a tenant, optionally tied to a user, with scope, type and audit times.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class ApiKey : IMultiTenant, IAuditable
{
    public required string Id { get; init; }
    public required string Value { get; set; }
    public ApiKeyScope Scope { get; set; }
    public ApiKeyType Type { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    /// <summary>
    /// Through IAuditable, the non-nullable CreatedAt always reads as a value, and setting null
    /// through the interface leaves the stored time unchanged.
    /// </summary>
    DateTime? IAuditable.CreatedAt { get => CreatedAt; set { if (value is { } v) CreatedAt = v; } }
    public string? UserId { get; set; }
    public string? TenantId { get; init; }
}
