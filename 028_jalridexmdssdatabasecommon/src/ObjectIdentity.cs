/*
 * Entity for a stored object, identified by the pair Id and ObjectIdentityHash, so one Id can
 * exist with several hashes. Every dependent table references it through both values. The
 * collections are navigation properties that Entity Framework populates when they are loaded.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class ObjectIdentity : IAuditable, IMultiTenant
{
    public required string Id { get; set; }
    public required string StorageId { get; set; }
    public required DateTime LastModifiedTime { get; set; }
    public required string StorageObjectHash { get; set; }
    public required string Path { get; set; }
    public required ProcessingType ProcessingType { get; set; }
    public required ObjectIdentityType Type { get; set; }

    public required string ObjectIdentityHash { get; set; }
    
    public DateTime? CreatedAt { get; set; } 
    public DateTime? LastUpdated { get; set; }
    
    public string TenantId { get; init; }
    
    /// <summary>
    /// An action appears in ObjectIdentityActions of the identity it belongs to and, when linked,
    /// in LinkedObjectIdentityActions of the second identity.
    /// </summary>
    public ICollection<ObjectIdentityAction> ObjectIdentityActions { get; set; }
    public ICollection<ObjectIdentityAction> LinkedObjectIdentityActions { get; set; }
    public ICollection<File> Files { get; set; }
    public ICollection<CoreScanResult> ScanResults { get; set; }
}
