/*
 * Decides whether an updated retention config differs from the current one by audit days, or by
 * the enabled flag or day count of either retention block. Both sides must hold a report retention
 * block, or no change is reported at all.
 */
namespace jalridex.mdss.core.infrastructure;

public static class RetentionConfigDtoExtensions
{
    /// <summary>
    /// For example, audit days of 30 against 90 return true when both report blocks exist. They
    /// return false when the updated config has no report block, because CheckNullity fails first.
    /// </summary>
    public static bool NeedsUpdate(this RetentionConfigDto current, RetentionConfigDto updated)
    {
        return CheckNullity(current, updated) && 
               (current.RetentionAuditDays != updated.RetentionAuditDays ||
                HasReportRetentionChanged(current, updated) ||
                HasRtpHistoryRetentionChanged(current, updated));
    }

    public static bool CheckNullity(RetentionConfigDto current, RetentionConfigDto updated)
    {
        return current.ReportRetentionConfiguration != null &&
               updated.ReportRetentionConfiguration != null;
    }

    private static bool RetentionValuesChanged(ReportRetentionDto current, ReportRetentionDto updated)
    {
        return current.IsEnabled != updated.IsEnabled ||
            current.RetentionDays != updated.RetentionDays;
    }

    private static bool HasReportRetentionChanged(RetentionConfigDto current, RetentionConfigDto updated)
    {
        return current.ReportRetentionConfiguration != null &&
               updated.ReportRetentionConfiguration != null &&
               RetentionValuesChanged(current.ReportRetentionConfiguration, updated.ReportRetentionConfiguration);
    }

    /// <summary>
    /// History blocks are compared only when present on both sides, and a missing one is treated as
    /// unchanged.
    /// </summary>
    private static bool HasRtpHistoryRetentionChanged(RetentionConfigDto current, RetentionConfigDto updated)
    {
        return current.RtpHistoryRetentionConfiguration != null &&
               updated.RtpHistoryRetentionConfiguration != null &&
               RetentionValuesChanged(current.RtpHistoryRetentionConfiguration, updated.RtpHistoryRetentionConfiguration);
    }
}
