/*
 * Event record whose Properties string is mapped to a required jsonb column, so it must hold
 * parseable JSON; Id, name and properties are fixed at creation.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class MdssEvent : IAuditable, IMultiTenant
{
    public required string Id { get; init; }
    
    public required string Properties { get; init; }
    
    public required string EventName { get; init; }

    public DateTime? CreatedAt { get; set; } 
    public DateTime? LastUpdated { get; set; }
    
    public string TenantId { get; init; }
}
