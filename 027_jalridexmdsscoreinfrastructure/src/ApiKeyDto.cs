/*
 * Transfer shape of an API key with its scope, type and creation time; UserId and TenantId may be
 * null.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class ApiKeyDto
{
    public string Id { get; set; }
    public string Value { get; set; }
    public ApiKeyScope Scope { get; set; }
    public ApiKeyType Type { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? UserId { get; set; }
    public string? TenantId { get; set; }
}
