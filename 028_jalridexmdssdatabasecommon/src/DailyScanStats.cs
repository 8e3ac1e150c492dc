using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

/// <summary>
/// One row of counters and byte sizes for a scan on a given date and tenant.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class DailyScanStats : IAuditable, IMultiTenant
{
    // Basic fields
    public required string Id { get; init; }
    /// <summary>
    /// Date is part of the unique key together with TenantId and ScanId, so a second row for the
    /// same day, tenant and scan is rejected.
    /// </summary>
    public required DateTime Date { get; init; }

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
    /// ScanId is part of the unique key, so it has to be set before the row is saved.
    /// </summary>
    public string ScanId { get; init; } = null!;

    public long? ScannedFilesCount { get; set; }
    public long? TotalFilesCount { get; set; }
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
    /// Returns a row with every counter at zero instead of null, so later additions start from a
    /// value. TenantId and the audit timestamps are left unset.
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


[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class DailyScanStatsEntityTypeConfiguration : IEntityTypeConfiguration<DailyScanStats>
{
    public void Configure(EntityTypeBuilder<DailyScanStats> builder)
    {
        builder.ToTable("daily_scan_stats");

        // Primary Key
        builder.HasKey(f => f.Id);

        // Unique Indexes
        builder.HasIndex(f => new {f.Date, f.TenantId, f.ScanId})
                .IsUnique();

        // Properties configuration
        builder.Property(f => f.Id);
        builder.Property(f => f.Date).IsRequired();
        builder.Property(f => f.ScannedFilesCount);
        builder.Property(f => f.TotalFilesCount);
        builder.Property(f => f.TotalFilesSize);
        builder.Property(f => f.ProcessingStateCanceledCount);
        builder.Property(f => f.ProcessingStateCanceledSize);
        builder.Property(f => f.ProcessingStateInProgressFilesCount);
        builder.Property(f => f.ProcessingStateInProgressFilesSize);
        builder.Property(f => f.ProcessingStateFailedCount);
        builder.Property(f => f.ProcessingStateFailedSize);
        builder.Property(f => f.ScanResultProcessInfoAllowedFilesCount);
        builder.Property(f => f.ScanResultProcessInfoAllowedFilesSize);
        builder.Property(f => f.ScanResultProcessInfoBlockedFilesCount);
        builder.Property(f => f.ScanResultProcessInfoBlockedFilesSize);
        builder.Property(f => f.ScanResultProcessInfoProcessedFilesCount);
        builder.Property(f => f.ScanResultProcessInfoProcessedFilesSize);
        builder.Property(f => f.ScanResultProcessInfoInfectedFilesCount);
        builder.Property(f => f.ScanResultProcessInfoFilesWithVulnerabilitiesCount);
        builder.Property(f => f.ScanResultProcessInfoFilesWithSensitiveDataCount);
        builder.Property(f => f.ScanResultFileScanInfoFilesBlockedBySandboxCount);
        builder.Property(f => f.DocumentsFilesCount);
        builder.Property(f => f.DocumentsEncryptedFilesCount);
        builder.Property(f => f.DiskImageFilesCount);
        builder.Property(f => f.AudioVideoFilesCount);
        builder.Property(f => f.OpenSSlEncryptedFilesCount);
        builder.Property(f => f.ArchivesFilesCount);
        builder.Property(f => f.ApplicationFilesCount);
        builder.Property(f => f.PdfFilesCount);
        builder.Property(f => f.TextFilesCount);
        builder.Property(f => f.MailFilesCount);
        builder.Property(f => f.OtherFilesCount);
        builder.Property(f => f.ExecutablesFilesCount);
        builder.Property(f => f.GraphicalFilesCount);
        builder.Property(f => f.SkippedFilesScanCount);
        builder.Property(f => f.FailedRemediationFilesCount);
        builder.Property(f => f.SanitizedFilesCount);
        builder.Property(f => f.RemediatedFilesCount);
        builder.Property(f => f.FailedSanitizedFilesCount);
        builder.Property(f => f.TenantId);
        builder.Property(f => f.ScanId);
        // The audit timestamps are required in the table even though the properties are nullable.
        builder.Property(f => f.CreatedAt).IsRequired();
        builder.Property(f => f.LastUpdated).IsRequired();
    }
}
