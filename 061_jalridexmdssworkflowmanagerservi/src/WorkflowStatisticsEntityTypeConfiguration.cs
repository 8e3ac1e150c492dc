/*
 * Defines the per-snapshot workflow statistics entity, the small count objects it holds, and its
 * table mapping. Each action outcome (tagging, keep, move, copy, delete) is a separate object with
 * a Total. Moves and copies also record the destination storage. The mapping stores the eleven
 * objects as jsonb columns of scan_workflow_snapshots_statistics. It also links each row
 * one-to-one with a ScanWorkflowSnapshot, whose WorkflowStatisticsId holds the foreign key.
 */
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class WorkflowStatistics : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    public required string ScanWorkflowSnapshotId { get; init; }

    /// <summary>
    /// Initialised with null! only to silence nullable warnings. The real value is whatever is
    /// assigned at creation or read back from the jsonb column.
    /// </summary>
    public TaggingStatistics TaggingStatistics { get; init; } = null!;

    public KeepStatistics KeepAllowedStatistics { get; init; } = null!;

    public KeepStatistics KeepBlockedStatistics { get; init; } = null!;

    public KeepStatistics KeepSanitizedStatistics { get; init; } = null!;

    public MovedStatistics MovedAllowedStatistics { get; init; } = null!;

    public MovedStatistics MovedSanitizedStatistics { get; init; } = null!;

    public MovedStatistics MovedBlockedStatistics { get; init; } = null!;

    /// <summary>
    /// Copy outcomes reuse MovedStatistics, so they carry a destination storage just as moves do.
    /// </summary>
    public MovedStatistics CopyAllowedStatistics { get; init; } = null!;

    public MovedStatistics CopyBlockedStatistics { get; init; } = null!;

    public DeleteStatistics DeleteAllowedStatistics { get; init; } = null!;

    public DeleteStatistics DeleteBlockedStatistics { get; init; } = null!;

    public DateTime? LastCalculatedStatisticsTime { get; set; }

    /// <summary>
    /// These are nullable here but configured IsRequired below, so their columns are non-nullable.
    /// </summary>
    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string TenantId { get; init; } = null!;

    public ScanWorkflowSnapshot ScanWorkflowSnapshot { get; init; } = null!;
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class MovedStatistics
{
    public required long Total { get; init; }

    public required NewStorage DestinationStorageInformation { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class DeleteStatistics
{
    public required long Total { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class TaggingStatistics
{
    public required long Total { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class KeepStatistics
{
    public required long Total { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class WorkflowStatisticsSqlEntityTypeConfiguration : IEntityTypeConfiguration<WorkflowStatistics>
{
    /// <summary>
    /// Column type name reused for all eleven statistic columns.
    /// </summary>
    private readonly string JsonBType = "jsonb";

    public void Configure(EntityTypeBuilder<WorkflowStatistics> builder)
    {
        builder.ToTable("scan_workflow_snapshots_statistics");

        builder.HasKey(u => u.Id);
        builder.Property(u => u.ScanWorkflowSnapshotId).IsRequired();
        builder.Property(u=> u.TaggingStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.KeepAllowedStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.KeepBlockedStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.KeepSanitizedStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.MovedAllowedStatistics).HasColumnType(JsonBType);
        builder.Property(u=> u.MovedSanitizedStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.MovedBlockedStatistics).HasColumnType(JsonBType);
        builder.Property(u=> u.CopyAllowedStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.CopyBlockedStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.DeleteAllowedStatistics).HasColumnType(JsonBType);
        builder.Property(u => u.DeleteBlockedStatistics).HasColumnType(JsonBType);
        builder.Property(u=> u.LastCalculatedStatisticsTime);
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(b => b.TenantId);

        // The foreign key sits on ScanWorkflowSnapshot.WorkflowStatisticsId, which makes the
        // snapshot the dependent side. ScanWorkflowSnapshotId on this entity is mapped only as a
        // required, indexed column.
        builder.HasOne(st => st.ScanWorkflowSnapshot)
            .WithOne(s => s.WorkflowStatistics)
            .HasForeignKey<ScanWorkflowSnapshot>(s => s.WorkflowStatisticsId);

        // Supports lookups of statistics by snapshot Id.
        builder.HasIndex(s => s.ScanWorkflowSnapshotId);
    }
}
