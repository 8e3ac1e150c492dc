namespace jalridex.mdss.remediations.service;

/// <summary>
/// New values for an object identity, carried by UpdateObjectIdentityDbRequest; a null
/// ObjectVersion keeps the stored object hash.
/// </summary>
[Serializable]
public sealed class UpdateObjectIdentity
{
    public DateTime LastModifiedTime { get; set; }
    public string ObjectIdentityHash { get; set; }
    public string? ObjectVersion { get; set; }
    public string Path { get; set; }
    public string? LinkedObjectIdentityId { get; set; }
}
