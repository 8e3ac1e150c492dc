/*
 * Maps the DailyScanStats entity for Entity Framework Core. It names the table, sets the key,
 * marks the date and audit timestamps required, lists the counter and size columns, and indexes
 * ScanId.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class DailyScanStatsEntityTypeConfiguration : IEntityTypeConfiguration<DailyScanStats>
{
    public void Configure(EntityTypeBuilder<DailyScanStats> builder)
    {
        // The table name is "daily_scan_caches", which differs from the entity name, so queries
        // written in raw SQL must use the table name.
        builder.ToTable("daily_scan_caches");

        // Id alone is the primary key, so several rows may share the same Date or ScanId.
        builder.HasKey(c => c.Id);
        // Date, CreatedAt and LastUpdated are the only properties explicitly marked required here.
        builder.Property(c => c.Date).IsRequired();
        // These bare Property calls add no settings of their own. Column names, types and
        // nullability come from the model conventions and each property's CLR type.
        builder.Property(c => c.ProcessingStateCanceledCount);
        builder.Property(c => c.ProcessingStateCanceledSize);
        builder.Property(c => c.ScanResultProcessInfoAllowedFilesCount);
        builder.Property(c => c.ScanResultProcessInfoAllowedFilesSize);
        builder.Property(c => c.ScanResultProcessInfoBlockedFilesCount);
        builder.Property(c => c.ScanResultProcessInfoProcessedFilesCount);
        builder.Property(c => c.ScanResultProcessInfoBlockedFilesSize);
        builder.Property(c => c.ScanResultProcessInfoProcessedFilesSize);
        builder.Property(c => c.ScanResultProcessInfoInfectedFilesCount);
        builder.Property(c => c.ScanResultProcessInfoFilesWithVulnerabilitiesCount);
        builder.Property(c => c.ScanResultProcessInfoFilesWithSensitiveDataCount);
        builder.Property(c => c.ScanResultFileScanInfoFilesBlockedBySandboxCount);
        builder.Property(c => c.ArchivesFilesCount);
        builder.Property(c => c.DocumentsEncryptedFilesCount);
        builder.Property(c => c.ExecutablesFilesCount);
        builder.Property(c => c.OpenSSlEncryptedFilesCount);
        builder.Property(c => c.PdfFilesCount);
        builder.Property(c => c.TextFilesCount);
        builder.Property(c => c.ApplicationFilesCount);
        builder.Property(c => c.DocumentsFilesCount);
        builder.Property(c => c.MailFilesCount);
        builder.Property(c => c.OtherFilesCount);
        builder.Property(c => c.GraphicalFilesCount);
        builder.Property(c => c.DiskImageFilesCount);
        builder.Property(c => c.AudioVideoFilesCount);
        builder.Property(c => c.SkippedFilesScanCount);
        builder.Property(c => c.ScannedFilesCount);
        builder.Property(c => c.TotalFilesCount);
        builder.Property(c => c.TotalFilesSize);
        builder.Property(c => c.ProcessingStateInProgressFilesCount);
        builder.Property(c => c.ProcessingStateInProgressFilesSize);
        builder.Property(c => c.ProcessingStateFailedCount);
        builder.Property(c => c.ProcessingStateFailedSize);
        builder.Property(c => c.FailedRemediationFilesCount);
        builder.Property(c => c.SanitizedFilesCount);
        builder.Property(c => c.FailedSanitizedFilesCount);
        builder.Property(c => c.RemediatedFilesCount);
        builder.Property(c => c.ScanId);
        builder.Property(c => c.CreatedAt).IsRequired();
        builder.Property(c => c.LastUpdated).IsRequired();
        // TenantId is mapped with no required flag and no index.
        builder.Property(c => c.TenantId);

        // This non-unique index speeds lookups of a scan's statistics rows by ScanId.
        builder.HasIndex(c => c.ScanId);
    }
}
