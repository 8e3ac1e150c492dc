/*
 * Remediation step attached to one File row through the pair FileId and FileScanCompletedTime,
 * with its type fixed at creation and its state changeable.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class ObjectRemediationAction : IAuditable, IMultiTenant
{
    public required string Id { get; set; }
    /// <summary>
    /// init-only, so the action type cannot change after construction, unlike ObjectActionState.
    /// </summary>
    public required ObjectActionType ObjectActionType { get; init; }
    public required ObjectActionState ObjectActionState { get; set; }
    public CdrObjectState? CdrObjectState { get; set; }
    /// <summary>
    /// Stored as a jsonb column; null and an empty list are distinct values.
    /// </summary>
    public IList<string>? Exceptions { get; set; }
    public required string FileId { get; set; }
    public required DateTime FileScanCompletedTime { get; set; }
    public string? RemediationId { get; set; }

    public DateTime? CreatedAt { get; set; } 
    public DateTime? LastUpdated { get; set; }
    
    public string TenantId { get; init; }
    
    public File File { get; set; }
}
