/*
 * Maps daily scan statistics between their query projections, the stored entity and a remediation
 * DTO, and checks whether a stored entity has every tracked counter filled in. IsUpToDate works on
 * the entity and only null-checks a fixed list of fields. ToDailyScanStats builds a new entity
 * from a projection, supplying a fresh identifier when none is passed and flattening the nested
 * file-type distribution into top-level counters. ToRemediationsStatisticsProjection copies
 * remediation counters one to one into a DTO. The methods keep no state and do not call one
 * another, so they can be used in any order.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.statistics;

/// <summary>
/// Holds extension methods for <see cref="DailyScanStatsProjection"/> instances.
/// </summary>
internal static class DailyScanStatsProjectionExtensions
{
    /// <summary>
    /// Determines whether all properties are all set and up-to-date or not.
    /// </summary>
    /// <param name="dailyScanStats">The daily scan stats.</param>
    /// <returns>true if it is up-to-date; otherwise, false.</returns>
    public static bool IsUpToDate(this DailyScanStats dailyScanStats)
    {
        // The && chain short-circuits, so a null entity returns false instead of throwing, and the
        // first null field ends the check. Only the listed fields count: TenantId, Date,
        // OpenSSlEncryptedFilesCount and the in-progress count and size are not checked, so their
        // values never affect the result. The null! on Id and ScanId only silences nullable
        // warnings, and the comparison stays an ordinary null check. A counter that is present but
        // zero passes, since only null fails.
        return dailyScanStats != null
            && dailyScanStats.Id != null!
            && dailyScanStats.ProcessingStateCanceledCount != null
            && dailyScanStats.ProcessingStateCanceledSize != null
            && dailyScanStats.ScanResultProcessInfoAllowedFilesCount != null
            && dailyScanStats.ScanResultProcessInfoAllowedFilesSize != null
            && dailyScanStats.ScanResultProcessInfoBlockedFilesCount != null
            && dailyScanStats.ScanResultProcessInfoBlockedFilesSize != null
            && dailyScanStats.ScanResultProcessInfoProcessedFilesCount != null
            && dailyScanStats.ScanResultProcessInfoProcessedFilesSize != null
            && dailyScanStats.ScanResultProcessInfoInfectedFilesCount != null
            && dailyScanStats.ScanResultProcessInfoFilesWithVulnerabilitiesCount != null
            && dailyScanStats.ScanResultProcessInfoFilesWithSensitiveDataCount != null
            && dailyScanStats.ScanResultFileScanInfoFilesBlockedBySandboxCount != null
            && dailyScanStats.DocumentsFilesCount != null
            && dailyScanStats.DocumentsEncryptedFilesCount != null
            && dailyScanStats.DiskImageFilesCount != null
            && dailyScanStats.AudioVideoFilesCount != null
            && dailyScanStats.ArchivesFilesCount != null
            && dailyScanStats.ApplicationFilesCount != null
            && dailyScanStats.PdfFilesCount != null
            && dailyScanStats.TextFilesCount != null
            && dailyScanStats.MailFilesCount != null
            && dailyScanStats.OtherFilesCount != null
            && dailyScanStats.ExecutablesFilesCount != null
            && dailyScanStats.GraphicalFilesCount != null
            && dailyScanStats.SkippedFilesScanCount != null
            && dailyScanStats.CreatedAt != null
            && dailyScanStats.LastUpdated != null
            && dailyScanStats.ScanId != null!
            && dailyScanStats.ScannedFilesCount != null
            && dailyScanStats.TotalFilesCount != null
            && dailyScanStats.TotalFilesSize != null
            && dailyScanStats.ProcessingStateFailedCount != null
            && dailyScanStats.ProcessingStateFailedSize != null
            && dailyScanStats.FailedRemediationFilesCount != null
            && dailyScanStats.SanitizedFilesCount != null
            && dailyScanStats.RemediatedFilesCount != null
            && dailyScanStats.FailedSanitizedFilesCount != null;
    }

    /// <summary>
    /// Converts the projection into a real entity instance.
    /// </summary>
    /// <param name="dailyScanStatsProjection">The projection instance.</param>
    /// <param name="id">The custom identifier instance.</param>
    /// <param name="tenantId">The custom tenant identifier.</param>
    /// <returns>The newly entity instance.</returns>
    public static DailyScanStats ToDailyScanStats(this DailyScanStatsProjection dailyScanStatsProjection, string? id = null, string? tenantId = null)
    {
        // A passed id is kept as is; otherwise Guid.CreateVersion7 supplies a new time-ordered
        // UUID string, so two calls without an id give two different identifiers. tenantId is
        // copied even when null. Projection properties ending in Projection map to the entity
        // property without that suffix, and SkippedFilesCount maps to SkippedFilesScanCount. Every
        // file-type count is read through ScanFilesDistribution, so the projection must carry a
        // non-null distribution or this throws. CreatedAt and LastUpdated are not set here, so
        // whether the new entity passes IsUpToDate depends on how the entity initializes them.
        return new()
        {
            Id = id ?? Guid.CreateVersion7().ToString(),
            TenantId = tenantId,
            Date = dailyScanStatsProjection.Date,
            ScanId = dailyScanStatsProjection.ScanId,
            ProcessingStateCanceledCount = dailyScanStatsProjection.ProcessingStateCanceledCountProjection,
            ProcessingStateCanceledSize = dailyScanStatsProjection.ProcessingStateCanceledSizeProjection,
            ScanResultProcessInfoAllowedFilesCount = dailyScanStatsProjection.ScanResultProcessInfoAllowedFilesCountProjection,
            ScanResultProcessInfoAllowedFilesSize = dailyScanStatsProjection.ScanResultProcessInfoAllowedFilesSizeProjection,
            ScanResultProcessInfoBlockedFilesCount = dailyScanStatsProjection.ScanResultProcessInfoBlockedFilesCountProjection,
            ScanResultProcessInfoBlockedFilesSize = dailyScanStatsProjection.ScanResultProcessInfoBlockedFilesSizeProjection,
            ScanResultProcessInfoProcessedFilesCount = dailyScanStatsProjection.ScanResultProcessInfoProcessedFilesCountProjection,
            ScanResultProcessInfoProcessedFilesSize = dailyScanStatsProjection.ScanResultProcessInfoProcessedFilesSizeProjection,
            ScanResultProcessInfoInfectedFilesCount = dailyScanStatsProjection.ScanResultProcessInfoInfectedFilesCountProjection,
            ScanResultProcessInfoFilesWithVulnerabilitiesCount = dailyScanStatsProjection.ScanResultProcessInfoFilesWithVulnerabilitiesCountProjection,
            ScanResultProcessInfoFilesWithSensitiveDataCount = dailyScanStatsProjection.ScanResultProcessInfoFilesWithSensitiveDataCountProjection,
            ScanResultFileScanInfoFilesBlockedBySandboxCount = dailyScanStatsProjection.ScanResultFileScanInfoFilesBlockedBySandboxCountProjection,
            ArchivesFilesCount = dailyScanStatsProjection.ScanFilesDistribution.ArchivesFilesCount,
            ApplicationFilesCount = dailyScanStatsProjection.ScanFilesDistribution.ApplicationFilesCount,
            DocumentsFilesCount = dailyScanStatsProjection.ScanFilesDistribution.DocumentsFilesCount,
            DocumentsEncryptedFilesCount = dailyScanStatsProjection.ScanFilesDistribution.DocumentsEncryptedFilesCount,
            ExecutablesFilesCount = dailyScanStatsProjection.ScanFilesDistribution.ExecutablesFilesCount,
            GraphicalFilesCount = dailyScanStatsProjection.ScanFilesDistribution.GraphicalFilesCount,
            DiskImageFilesCount = dailyScanStatsProjection.ScanFilesDistribution.DiskImageFilesCount,
            AudioVideoFilesCount = dailyScanStatsProjection.ScanFilesDistribution.AudioVideoFilesCount,
            OpenSSlEncryptedFilesCount = dailyScanStatsProjection.ScanFilesDistribution.OpenSSlEncryptedFilesCount,
            PdfFilesCount = dailyScanStatsProjection.ScanFilesDistribution.PdfFilesCount,
            TextFilesCount = dailyScanStatsProjection.ScanFilesDistribution.TextFilesCount,
            MailFilesCount = dailyScanStatsProjection.ScanFilesDistribution.MailFilesCount,
            OtherFilesCount = dailyScanStatsProjection.ScanFilesDistribution.OtherFilesCount,
            SkippedFilesScanCount = dailyScanStatsProjection.SkippedFilesCount,
            ScannedFilesCount = dailyScanStatsProjection.ScannedFilesCount,
            TotalFilesCount = dailyScanStatsProjection.TotalFilesCount,
            TotalFilesSize = dailyScanStatsProjection.TotalFilesSize,
            ProcessingStateInProgressFilesCount = dailyScanStatsProjection.ProcessingStateInProgressFilesCount,
            ProcessingStateInProgressFilesSize = dailyScanStatsProjection.ProcessingStateInProgressFilesSize,
            ProcessingStateFailedCount = dailyScanStatsProjection.ProcessingStateFailedCount,
            ProcessingStateFailedSize = dailyScanStatsProjection.ProcessingStateFailedSize,
            FailedRemediationFilesCount = dailyScanStatsProjection.FailedRemediationFilesCount,
            SanitizedFilesCount = dailyScanStatsProjection.SanitizedFilesCount,
            FailedSanitizedFilesCount = dailyScanStatsProjection.FailedSanitizedFilesCount,
            RemediatedFilesCount = dailyScanStatsProjection.RemediatedFilesCount,
        };
    }

    /// <summary>
    /// Converts the projection into a real entity instance.
    /// </summary>
    /// <param name="remediationsStatisticsProjectionSql">The projection instance.</param>
    /// <returns>The newly entity instance.</returns>
    public static RemediationsStatisticsProjectionDto ToRemediationsStatisticsProjection(this RemediationsStatisticsProjection remediationsStatisticsProjectionSql)
    {
        // Copies each of the eleven remediation counters by name into a new DTO with no conversion
        // or defaulting, so a counter added to the projection is not carried over unless a line is
        // added here. The source is read directly, so calling this on a null projection throws.
        return new()
        {
            TaggingCount = remediationsStatisticsProjectionSql.TaggingCount,
            KeepSanitizedCount = remediationsStatisticsProjectionSql.KeepSanitizedCount,
            CopyAllowedCount = remediationsStatisticsProjectionSql.CopyAllowedCount,
            CopyBlockedCount = remediationsStatisticsProjectionSql.CopyBlockedCount,
            DeleteAllowedCount = remediationsStatisticsProjectionSql.DeleteAllowedCount,
            KeepAllowedCount = remediationsStatisticsProjectionSql.KeepAllowedCount,
            DeleteBlockedCount = remediationsStatisticsProjectionSql.DeleteBlockedCount,
            KeepBlockedCount = remediationsStatisticsProjectionSql.KeepBlockedCount,
            MoveAllowedCount = remediationsStatisticsProjectionSql.MoveAllowedCount,
            MoveBlockedCount = remediationsStatisticsProjectionSql.MoveBlockedCount,
            MoveSanitizedCount = remediationsStatisticsProjectionSql.MoveSanitizedCount,
        };
    }
}
