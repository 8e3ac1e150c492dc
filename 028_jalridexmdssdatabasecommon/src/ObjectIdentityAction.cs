/*
 * Records one action taken on an object identity, which it references by the Id and hash pair. The
 * optional Linked pair can point at a second identity.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class ObjectIdentityAction : IAuditable, IMultiTenant
{
    public required string Id { get; set; }
    public required string ObjectIdentityId { get; set; }
    public required string ObjectIdentityHash { get; set; }
    /// <summary>
    /// The two linked fields form one composite foreign key. Entity Framework treats the link as
    /// absent when either part is null.
    /// </summary>
    public string? LinkedObjectIdentityId { get; set; }
    public string? LinkedObjectIdentityHash { get; set; }
    public required ObjectAction ActionCategory { get; set; }
    public required DateTime Date { get; set; } 
    public string? Path { get; set; }
    public IdentityActionRemediationType? Remediation { get; set; }
    public DateTime? CreatedAt { get; set; } 
    public DateTime? LastUpdated { get; set; }
    
    public string TenantId { get; init; }
    
    public ObjectIdentity ObjectIdentity { get; set; }
    public ObjectIdentity? LinkedObjectIdentity { get; set; }
    
}
