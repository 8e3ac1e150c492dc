/*
 * Maps archive scan results to the archive_scan_results table; through CoreScanResultBase they
 * carry the same verdict and count columns as a scan result. Each row points at its owning
 * CoreScanResult through ScanResultId. The relationship configured below makes that a required
 * foreign key with cascade delete, so deleting a scan result also deletes its archive rows.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class ArchiveScanResult : CoreScanResultBase
{
    public string? ParentId { get; set; }
    /// <summary>
    /// Required string foreign key to scan_results.Id; because it is non-nullable, every archive
    /// row must reference an existing scan result.
    /// </summary>
    public required string ScanResultId { get; set; }
    public CoreScanResult? ScanResults { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class ArchiveScanResultsEntityTypeConfiguration : IEntityTypeConfiguration<ArchiveScanResult>
{
    public void Configure(EntityTypeBuilder<ArchiveScanResult> builder)
    {
        builder.ToTable("archive_scan_results");

        // Primary key
        builder.HasKey(s => s.Id);

        // Properties' name and type
        builder.Property(s => s.Id);
        builder.Property(s => s.ParentId);
        // The column name is set explicitly, so it stays CoreScanResult whatever naming convention
        // the model applies.
        builder.Property(s => s.CoreScanResult).HasColumnName("CoreScanResult");
        builder.Property(s => s.ScanAllResultI);
        builder.Property(s => s.TotalDetections);
        builder.Property(s => s.Vulnerabilities);
        builder.Property(b => b.HasVulnerability);
        builder.Property(s => s.ScanResultId);
        builder.Property(s => s.ResultI).HasColumnType("smallint");
        builder.Property(f => f.TenantId);
        builder.Property(s => s.LastUpdated).IsRequired();
        builder.Property(s => s.CreatedAt).IsRequired();

        // Indexes
        builder.HasIndex(s => s.Id);
        builder.HasIndex(s => s.ResultI);
        builder.HasIndex(s => s.ScanAllResultI);
        builder.HasIndex(s => s.TotalDetections);
        builder.HasIndex(s => s.DlpVerdict);
        builder.HasIndex(s => s.Vulnerabilities);
        builder.HasIndex(s => s.HasVulnerability);

        // Relationships
        builder.HasOne(s => s.ScanResults)
               .WithMany(s=> s.ArchiveScanResults)
               .HasForeignKey(s => s.ScanResultId)
               .OnDelete(DeleteBehavior.Cascade);
    }
}
