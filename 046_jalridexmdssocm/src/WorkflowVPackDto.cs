/*
 * Describes a workflow carried in a vpack; NeedsUpdate decides whether a stored workflow differs
 * from a new one. The comparison covers Name, both scan pool ids, identity scanning, scan
 * interval, ScanProcessFlow, the first rule and UserAgent, and it stops at the first difference.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.ocm;

[Serializable]
public sealed class WorkflowVPackDto
{
    /// <summary>
    /// Id, UserAgent, ScanProcessFlow, IsIdentityScanningEnabled and Remediation have setters and
    /// can change after construction; the other fields are init-only.
    /// </summary>
    public required string Id { get; set; }
    public string? ScanPoolId { get; init; }
    public IEnumerable<string>? Rules { get; init; }
    public required string Name { get; init; }
    public string? UserAgent { get; set; }
    public ScanProcessFlowDto? ScanProcessFlow { get; set; }
    public bool? IsIdentityScanningEnabled { get; set; }
    public int? ScanIntervalDays { get; init; }
    public string? FailOverScanPoolId { get; init; }
    public WorkflowTypeDto Type { get; init; }
    public RemediationDto Remediation { get; set; }
}

public static class WorkflowVPackDtoExtensions
{
    /// <summary>
    /// Basic properties are checked before rules and UserAgent, and any single difference returns
    /// true.
    /// </summary>
    public static bool NeedsUpdate(this WorkflowVPackDto current, WorkflowVPackDto updated)
    {
        return HaveBasicPropertiesChanged(current, updated) ||
               HasRulesChanged(current, updated) ||
               current.UserAgent != updated.UserAgent;
    }

    private static bool HaveScanPoolsPropertiesChanged(WorkflowVPackDto current, WorkflowVPackDto updated)
    {
        return current.ScanPoolId != updated.ScanPoolId ||
               current.FailOverScanPoolId != updated.FailOverScanPoolId;
    }

    private static bool HaveBasicPropertiesChanged(WorkflowVPackDto current, WorkflowVPackDto updated)
    {
        return current.Name != updated.Name ||
               HaveScanPoolsPropertiesChanged(current, updated) ||
               HaveIdentityAndScanPropertiesChanged(current, updated);
    }

    private static bool HasRulesChanged(WorkflowVPackDto current, WorkflowVPackDto updated)
    {
        // Only the first element of each list is compared. ["a","b"] against ["a","c"] gives
        // false, and a null list against an empty one also gives false, since both yield null.
        return current.Rules?.FirstOrDefault() != updated.Rules?.FirstOrDefault();
    }

    private static bool HaveIdentityAndScanPropertiesChanged(WorkflowVPackDto current, WorkflowVPackDto updated)
    {
        // ScanProcessFlow is compared with its type's != operator, and the nullable bool and int
        // use lifted comparison, where null differs from any value.
        return
            current.IsIdentityScanningEnabled != updated.IsIdentityScanningEnabled ||
            current.ScanIntervalDays != updated.ScanIntervalDays ||
            current.ScanProcessFlow != updated.ScanProcessFlow;
    }
}
