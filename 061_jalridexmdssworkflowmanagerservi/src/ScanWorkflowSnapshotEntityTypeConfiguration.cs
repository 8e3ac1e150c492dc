/*
 * Maps ScanWorkflowSnapshot to the "scan_workflow_snapshots" table for Entity Framework Core.
 * Every captured copy of related data is stored as a jsonb document next to the plain id columns.
 * It ties each snapshot to its scan, optionally to a workflow, and one-to-one to a statistics row,
 * and indexes the columns used to look snapshots up by scan or scan pool.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;
namespace jalridex.mdss.workflowmanager.service;


[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanWorkflowSnapshotEntityTypeConfiguration : IEntityTypeConfiguration<ScanWorkflowSnapshot>
{

    /// <summary>
    /// Column type shared by all the snapshot documents below, so one value controls their storage.
    /// </summary>
    private readonly string JsonBType = "jsonb";

    public void Configure(EntityTypeBuilder<ScanWorkflowSnapshot> builder)
    {
        builder.ToTable("scan_workflow_snapshots");
        builder.HasKey(u => u.Id);
        builder.Property(u => u.StartTimestamp);
        builder.Property(u => u.StopTimestamp);
        builder.Property(u => u.ScanId);
        builder.Property(u => u.WorkflowId);
        builder.Property(u => u.StorageId);
        builder.Property(u => u.AccountId);
        builder.Property(u => u.ScanPoolId);
        builder.Property(u => u.FailoverScanPoolId);
        builder.Property(u => u.WorkflowStatisticsId);
        // Each snapshot object is serialized whole into jsonb; a change to the shape of these
        // types changes what is stored and must still read back older rows.
        builder.Property(u => u.WorkflowSnapshot).HasColumnType(JsonBType);
        builder.Property(u => u.WorkflowStatisticsSnapshot).HasColumnType(JsonBType);
        builder.Property(u => u.StorageSnapshot).HasColumnType(JsonBType);
        builder.Property(u => u.AccountSnapshot).HasColumnType(JsonBType);
        builder.Property(u => u.ScanPoolSnapshot).HasColumnType(JsonBType);
        builder.Property(u => u.FailOverScanPoolSnapshot).HasColumnType(JsonBType);
        builder.Property(u => u.ScanInstancesSnapshot).HasColumnType(JsonBType);
        builder.Property(u => u.FailOverScanInstancesSnapshot).HasColumnType(JsonBType);
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(b => b.TenantId);
        builder.Property(u => u.RealTimeStartDate);

        // No delete behavior is given, so Entity Framework's default for this foreign key applies;
        // ScanEntityTypeConfiguration declares the same relationship.
        builder.HasOne<Scan>(s => s.Scan)
            .WithMany(sc => sc.ScanWorkflowSnapshots)
            .HasForeignKey(s => s.ScanId);

        // Deleting a workflow keeps its snapshots and clears their WorkflowId.
        builder.HasOne<Workflow>(s => s.Workflow)
            .WithMany(w => w.ScanWorkflowSnapshots)
            .HasForeignKey(s => s.WorkflowId)
            .OnDelete(DeleteBehavior.SetNull);

        // The foreign key sits on the snapshot, so the statistics row is the principal; with
        // Cascade, deleting that statistics row also deletes the snapshot pointing to it.
        builder.HasOne(s => s.WorkflowStatistics)
            .WithOne(st => st.ScanWorkflowSnapshot)
            .HasForeignKey<ScanWorkflowSnapshot>(s => s.WorkflowStatisticsId)
            .OnDelete(DeleteBehavior.Cascade);

        // Index for fetching all snapshots of one scan.
        builder.HasIndex(s => s.ScanId);

        builder.HasIndex(s => s.ScanPoolId);

        builder.HasIndex(s => s.FailoverScanPoolId);
    }


}
