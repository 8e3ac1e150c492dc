/*
 * Maps the Scan entity to the "scans" table for Entity Framework Core. It sets the key, the
 * columns and their types, links each scan to an optional scheduled scan and workflow, and links
 * it to its workflow snapshots. Two free-form properties are stored as PostgreSQL jsonb documents,
 * and lookups by name and start time get indexes.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanEntityTypeConfiguration : IEntityTypeConfiguration<Scan>
{
    public void Configure(EntityTypeBuilder<Scan> builder)
    {
        builder.ToTable("scans");
        builder.HasKey(u => u.Id);
        builder.Property(b => b.Id);
        builder.Property(u => u.Name);
        builder.Property(u => u.DiscoveryState);
        builder.Property(u => u.ScanningState);
        builder.Property(u => u.ScanType);
        builder.Property(u => u.StartTime);
        builder.Property(u => u.StopTime);
        builder.Property(u => u.ScanPartition);
        builder.Property(u => u.ExecutionId);
        // Errors is serialized into a single jsonb column rather than a child table, so it is read
        // and written whole with the row.
        builder.Property(u => u.Errors).HasColumnType("jsonb");
        builder.Property(u => u.Priority);
        builder.Property(u => u.RealTimeIsEnabled);
        builder.Property(u => u.RealTimeStartDate);
        builder.Property(u => u.RealTimeHandlingType);
        builder.Property(u => u.AdditionalProperties).HasColumnType("jsonb");
        builder.Property(u => u.StorageId);
        builder.Property(b => b.ScanScheduleId);
        builder.Property(b => b.UserId);
        builder.Property(b => b.WorkflowId);
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(u => u.TenantId);

        // Deleting a scheduled scan keeps its scans and clears their ScanScheduleId instead of
        // deleting them; ScheduleScanEntityTypeConfiguration declares the same relationship from
        // the other side, so both must stay in agreement.
        builder.HasOne<ScheduledScan>(s => s.ScheduleScan)
            .WithMany(sch => sch.Scans)
            .HasForeignKey(s => s.ScanScheduleId)
            .OnDelete(DeleteBehavior.SetNull);
        // Deleting a workflow likewise keeps its scans and sets their WorkflowId to null.
        builder.HasOne<Workflow>(s => s.Workflow)
            .WithMany(w => w.Scans)
            .HasForeignKey(s => s.WorkflowId)
            .OnDelete(DeleteBehavior.SetNull);
        // No delete behavior is given here, so Entity Framework's default for this foreign key
        // applies; the same link is configured from the snapshot side.
        builder.HasMany<ScanWorkflowSnapshot>(s => s.ScanWorkflowSnapshots)
            .WithOne(sn => sn.Scan)
            .HasForeignKey(s => s.ScanId);

        // The index is explicitly non-unique, so several scans may share a name.
        builder.HasIndex(u => u.Name).IsUnique(false);
        builder.HasIndex(u => u.StartTime);
    }
}
