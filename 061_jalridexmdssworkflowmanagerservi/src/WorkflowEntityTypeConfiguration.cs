/*
 * Maps the Workflow entity to the scan_workflows table for Entity Framework Core, covering its
 * key, columns, indexes and relations to filters, scans, snapshots and remediations, and is picked
 * up by the context's ApplyConfigurationsFromAssembly call.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class WorkflowEntityTypeConfiguration : IEntityTypeConfiguration<Workflow>
{
    public void Configure(EntityTypeBuilder<Workflow> builder)
    {
        builder.ToTable("scan_workflows");

        builder.HasKey(u => u.Id);

        builder.Property(u => u.Id).IsRequired();
        builder.Property(u => u.Name);
        builder.Property(u => u.ScanProcessFlow);

        builder.Property(u => u.IsIdentityScanningEnabled)
            .HasDefaultValue(false);
        builder.Property(u => u.ScanIntervalDays);
        builder.Property(u => u.Type);
        // Rules, supported technologies and file definition are stored as PostgreSQL jsonb
        // documents rather than in separate tables.
        builder.Property(u => u.Rules)
            .HasColumnType("jsonb");
        builder.Property(u => u.WorkflowSupportedTechnologies)
            .HasColumnType("jsonb");
        builder.Property(u => u.UserAgent);
        builder.Property(u => u.FileDefinition)
            .HasColumnType("jsonb");

        builder.Property(u => u.ScanPoolId);
        builder.Property(u => u.FailOverScanPoolId!);

        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(f => f.TenantId);

        builder.HasIndex(u => u.Name);
        builder.HasIndex(u => u.ScanPoolId);

        // Deleting a workflow cascades to its single filters record.
        builder.HasOne(f => f.Filters)
            .WithOne(f => f.Workflow)
            .OnDelete(DeleteBehavior.Cascade);

        // Scans use the conventional foreign key and delete behaviour. Snapshots and remediations
        // name WorkflowId as their key, and remediation deletes also cascade.
        builder.HasMany(w => w.Scans)
            .WithOne(s => s.Workflow);

        builder.HasMany(w => w.ScanWorkflowSnapshots)
            .WithOne(s => s.Workflow)
            .HasForeignKey(s => s.WorkflowId);

        builder.HasMany(w => w.Remediations)
            .WithOne(r => r.Workflow)
            .HasForeignKey(r => r.WorkflowId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
