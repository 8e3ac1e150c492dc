/*
 * Transfer types for an object identity and the actions recorded against it; each action refers
 * back to its identity by ObjectIdentityId.
 */
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// A tracked storage object with the actions taken on it; identified by Id together with ObjectIdentityHash.
/// </summary>
[Serializable]
public class ObjectIdentityDto
{
    public string Id { get; set; }
    public string StorageId { get; set; }
    public DateTime LastModifiedTime { get; set; }
    public string StorageObjectHash { get; set; }
    public string Path { get; set; }
    public ProcessingType ProcessingType { get; set; }
    public ObjectIdentityType Type { get; set; }
    public string ObjectIdentityHash { get; set; }
    /// <summary>
    /// Nullable, unlike the action lists on FileDto, so an identity may come with no list at all.
    /// </summary>
    public List<ObjectIdentityActionDto>? ObjectIdentityActions { get; set; }
    public string TenantId { get; set; }
    public DateTime? LastUpdated { get; set; }
}

[Serializable]
public class ObjectIdentityActionDto
{
    public string Id { get; set; }
    public string ObjectIdentityId { get; set; }
    public ObjectAction ActionCategory { get; set; }
    public DateTime Date { get; set; }
    public string? Path { get; set; }
    /// <summary>
    /// Refers to a second identity when an action involves another object.
    /// </summary>
    public string? LinkedObjectIdentityId { get; set; }
    public IdentityActionRemediationType? Remediation { get; set; }
    public string TenantId { get; set; }
    public DateTime? LastUpdated { get; set; }
}
