/*
 * CoreScanResultBase carries the verdict and count fields. CoreScanResult adds links to the
 * scanned object identity, its files and the engine set used, and
 * ScanResultsEntityTypeConfiguration maps it to scan_results. Archive results inherit the same
 * base but map to their own table, so each table has its own copy of the base columns. Each
 * verdict and count column gets a single-column index, and BuildStatisticsIndexes adds a covering
 * index for statistics reads.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class CoreScanResultBase: IAuditable, IMultiTenant
{
    public required string Id { get; set; }
    public required string CoreScanResult { get; set; }
    public required ResultI ResultI { get; set; }
    public required short ScanAllResultI { get; set; }
    public short? TotalDetections { get; set; }
    public short? Vulnerabilities { get; set; }
    public short? DlpVerdict { get; set; }
    public bool? HasVulnerability { get; set; }
    public SandboxVerdict? SandboxVerdict { get; set; }
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string TenantId { get; init; } = null!;
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class CoreScanResult: CoreScanResultBase
{
    public string? ScanInstanceUrl { get; set; }
    public string? ScanWorkflowSnapshotId { get; set; }
    public required string CoreEnginesHash { get; set; }
    
    public required string ObjectIdentityId { get; set; }
    /// <summary>
    /// Second half of the composite foreign key to ObjectIdentity; together with ObjectIdentityId
    /// it must match the principal's two-part key.
    /// </summary>
    public required string ObjectIdentityHash { get; set; }
    public ObjectIdentity? ObjectIdentity { get; set; }
    public CoreEnginesInformation? CoreEnginesInformation { get; init; }
    public ICollection<File> Files { get; init; } = new List<File>();
    public ICollection<ArchiveScanResult> ArchiveScanResults { get; init; } = new List<ArchiveScanResult>();
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class ScanResultsEntityTypeConfiguration : IEntityTypeConfiguration<CoreScanResult>
{
    public void Configure(EntityTypeBuilder<CoreScanResult> builder)
    {
        builder.ToTable("scan_results");

        // Primary key
        builder.HasKey(s => s.Id);

        // Properties' name and type
        builder.Property(s => s.Id);
        builder.Property(s => s.CoreScanResult);
        builder.Property(s => s.ScanAllResultI);
        builder.Property(s => s.TotalDetections);
        builder.Property(s => s.Vulnerabilities);
        builder.Property(s => s.DlpVerdict);
        builder.Property(b => b.HasVulnerability);
        builder.Property(b => b.CoreEnginesHash);
        builder.Property(s => s.ObjectIdentityId);
        builder.Property(s => s.ObjectIdentityHash);
        builder.Property(s => s.ScanInstanceUrl);
        builder.Property(s => s.ScanWorkflowSnapshotId);
        // ResultI and SandboxVerdict are stored in smallint columns, so their numeric values must
        // fit in 16 bits, -32768 to 32767.
        builder.Property(s => s.ResultI).HasColumnType("smallint");
        builder.Property(s => s.SandboxVerdict).HasColumnType("smallint");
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
        builder.HasIndex(s => s.SandboxVerdict);
        BuildStatisticsIndexes(builder);

        // Relationships
        builder.HasOne(s => s.ObjectIdentity)
               .WithMany(o => o.ScanResults)
               .HasForeignKey(s => new { s.ObjectIdentityId, s.ObjectIdentityHash });
        // One-to-many to File, keyed by File.ScanResultId, with File.ScanResult as the inverse
        // navigation.
        builder.HasMany(s => s.Files)
               .WithOne(f => f.ScanResult)
               .HasForeignKey(f => new {f.ScanResultId});
        // Many results can point at one CoreEnginesInformation row by hash; WithMany() with no
        // argument means the engine set has no navigation back to its results.
        builder.HasOne(s => s.CoreEnginesInformation)
               .WithMany()
               .HasForeignKey(s => s.CoreEnginesHash);
    }

    /// <summary>
    /// Builds an index on Id that INCLUDEs the verdict columns, so a query that finds rows by Id
    /// and reads only these fields can be answered from the index alone. Neither Id index is named,
    /// so EF Core resolves this call to the same index as the earlier HasIndex(s =&gt; s.Id) and
    /// adds the included columns to it. IsCreatedConcurrently(false) keeps the migration from using
    /// CREATE INDEX CONCURRENTLY.
    /// </summary>
    private static void BuildStatisticsIndexes(EntityTypeBuilder<CoreScanResult> builder)
    {
        builder.HasIndex(s => new
            {
                s.Id
            })
            .IncludeProperties(s => new
            {
                s.ResultI,
                s.ScanAllResultI,
                s.HasVulnerability,
                s.DlpVerdict,
                s.SandboxVerdict
            })
            .IsCreatedConcurrently(false);
    }
}
