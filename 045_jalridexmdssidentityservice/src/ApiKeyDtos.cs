/*
 * Input shapes for API keys. Creating a key takes its value, scope, type and owner, with CreatedAt
 * defaulting to the UTC time the DTO is built. Updating a key can change only its Value.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class AddApiKeyDto
{
    public required string Value { get; set; }
    public ApiKeyScope Scope { get; set; }
    public ApiKeyType Type { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? UserId { get; set; }
    public string? TenantId { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed class UpdateApiKeyDto
{
    public string? Value { get; set; }
}
