/*
 * Defines one day's aggregated scan statistics, identified by Id and tied to a ScanId and a Date.
 * It holds nullable counts and sizes grouped into processing-state, verdict, file-type and
 * remediation totals. GetEmptyScanStats produces the starting row for a scan and a day with every
 * counter at zero, so later updates have a number to add to.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class DailyScanStats : IAuditable, IMultiTenant
{
    // Basic fields
    public required string Id { get; init; }
    public required DateTime Date { get; init; }

    /// <summary>
    /// The first twelve counters are init-only and can be given only when the object is created.
    /// The file-type, total and remediation counters further down have setters and can change on a
    /// tracked instance.
    /// </summary>
    public long? ProcessingStateCanceledCount { get; init; }
    public long? ProcessingStateCanceledSize { get; init; }
    public long? ScanResultProcessInfoAllowedFilesCount { get; init; }
    public long? ScanResultProcessInfoAllowedFilesSize { get; init; }
    public long? ScanResultProcessInfoBlockedFilesCount { get; init; }
    public long? ScanResultProcessInfoBlockedFilesSize { get; init; }
    public long? ScanResultProcessInfoProcessedFilesCount { get; init; }
    public long? ScanResultProcessInfoProcessedFilesSize { get; init; }
    public long? ScanResultProcessInfoInfectedFilesCount { get; init; }
    public long? ScanResultProcessInfoFilesWithVulnerabilitiesCount { get; init; }
    public long? ScanResultProcessInfoFilesWithSensitiveDataCount { get; init; }
    public long? ScanResultFileScanInfoFilesBlockedBySandboxCount { get; init; }
    public long? DocumentsFilesCount { get; set; }
    public long? DocumentsEncryptedFilesCount { get; set; }
    public long? DiskImageFilesCount { get; set; }
    public long? AudioVideoFilesCount { get; set; }
    public long? OpenSSlEncryptedFilesCount { get; set; }
    public long? ArchivesFilesCount { get; set; }
    public long? ApplicationFilesCount { get; set; }
    public long? PdfFilesCount { get; set; }
    public long? TextFilesCount { get; set; }
    public long? MailFilesCount { get; set; }
    public long? OtherFilesCount { get; set; }
    public long? ExecutablesFilesCount { get; set; }
    public long? GraphicalFilesCount { get; set; }
    public long? SkippedFilesScanCount { get; set; }
    
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }

    // Tenant scoped properties
    public string TenantId { get; init; } = null!;
    /// <summary>
    /// The null-forgiving default leaves this null until an initializer supplies it, as
    /// GetEmptyScanStats does.
    /// </summary>
    public string ScanId { get; init; } = null!;

    public long? ScannedFilesCount { get; set; }
    public long? TotalFilesCount { get; set; }
    /// <summary>
    /// Sizes are long? like the counts, so a daily total above int.MaxValue, 2,147,483,647, still
    /// fits.
    /// </summary>
    public long? TotalFilesSize { get; set; }
    public long? ProcessingStateInProgressFilesCount { get; set; }
    public long? ProcessingStateInProgressFilesSize { get; set; }
    public long? ProcessingStateFailedCount { get; set; }
    public long? ProcessingStateFailedSize { get; set; }

    // Remediation related fields
    public long? FailedRemediationFilesCount { get; set; }
    public long? SanitizedFilesCount { get; set; }
    public long? RemediatedFilesCount { get; set; }
    public long? FailedSanitizedFilesCount { get; set; }

    /// <summary>
    /// Returns a new row for scanId on date with every nullable counter set to 0 rather than left
    /// null. That matters because C# lifted arithmetic keeps null: a null count plus 1 is still
    /// null, while 0 plus 1 is 1. Id comes from Guid.CreateVersion7, whose leading bits are a
    /// millisecond timestamp, so ids created later generally sort after earlier ones.
    /// </summary>
    public static DailyScanStats GetEmptyScanStats(string scanId, DateTime date)
    {
        return new DailyScanStats
        {
            Id = Guid.CreateVersion7().ToString(),
            ScanId = scanId,
            Date = date,
            
            ScanResultProcessInfoBlockedFilesCount = 0,
            ScanResultProcessInfoProcessedFilesCount = 0,
            ScanResultProcessInfoBlockedFilesSize = 0,
            ScanResultProcessInfoProcessedFilesSize = 0,
            ScanResultProcessInfoInfectedFilesCount = 0,
            ScanResultProcessInfoFilesWithVulnerabilitiesCount = 0,
            ScanResultProcessInfoFilesWithSensitiveDataCount = 0,
            ScanResultFileScanInfoFilesBlockedBySandboxCount = 0,
            ProcessingStateCanceledCount = 0,
            ProcessingStateCanceledSize = 0,
            ScanResultProcessInfoAllowedFilesCount = 0,
            ScanResultProcessInfoAllowedFilesSize = 0,
            ArchivesFilesCount = 0,
            ApplicationFilesCount = 0,
            DocumentsFilesCount = 0,
            DocumentsEncryptedFilesCount = 0,
            ExecutablesFilesCount = 0,
            GraphicalFilesCount = 0,
            DiskImageFilesCount = 0,
            AudioVideoFilesCount = 0,
            OpenSSlEncryptedFilesCount = 0,
            PdfFilesCount = 0,
            TextFilesCount = 0,
            MailFilesCount = 0,
            OtherFilesCount = 0,
            SkippedFilesScanCount = 0,
            ScannedFilesCount = 0,
            TotalFilesCount = 0,
            TotalFilesSize = 0,
            ProcessingStateInProgressFilesCount = 0,
            ProcessingStateInProgressFilesSize = 0,
            ProcessingStateFailedCount = 0,
            ProcessingStateFailedSize = 0,
            FailedRemediationFilesCount = 0,
            SanitizedFilesCount = 0,
            FailedSanitizedFilesCount = 0,
            RemediatedFilesCount = 0
        };
    }
}

