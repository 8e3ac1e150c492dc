/*
 * Carries audit-log retention days, optional report and history retention blocks, and an internal
 * result marker.
 */
namespace jalridex.mdss.core.infrastructure;
[Serializable]
public sealed class RetentionConfigDto : RestResponse
{
    public int RetentionAuditDays { get; set; }
    public ReportRetentionDto? ReportRetentionConfiguration { get; set; }
    public ReportRetentionDto? RtpHistoryRetentionConfiguration { get; set; }
    /// <summary>
    /// It is internal, so code outside this assembly can neither read nor set it.
    /// </summary>
    internal ResultType Result { get; init; }
    internal enum ResultType
    {
        Success,
        NotFound
    }
}

[Serializable]
public sealed class ReportRetentionDto
{
    public bool IsEnabled { get; set; }
    public int RetentionDays { get; set; }
}
