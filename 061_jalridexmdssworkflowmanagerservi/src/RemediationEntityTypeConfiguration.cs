/*
 * Maps Remediation to the remediations table and ties many remediation rows to one Workflow
 * through WorkflowId.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class RemediationEntityTypeConfiguration : IEntityTypeConfiguration<Remediation>
{
	public void Configure(EntityTypeBuilder<Remediation> builder)
	{
		builder.ToTable("remediations");
		builder.HasKey(u => u.Id);
		builder.Property(u => u.Id).IsRequired();
		builder.Property(u => u.WorkflowId);
		builder.Property(u => u.IsEnabled);
		builder.Property(u => u.Type);
		builder.Property(u => u.HandlingType);
		builder.Property(u => u.Configuration);
		// These audit columns are non-null, so CreatedAt and LastUpdated must have values whenever
		// a row is saved.
		builder.Property(b => b.CreatedAt).IsRequired();
		builder.Property(b => b.LastUpdated).IsRequired();

		builder.Property(f => f.TenantId);

		// Configure one-to-many relationship with Workflow
		builder.HasOne(r => r.Workflow)
			   .WithMany(w => w.Remediations)
			   .HasForeignKey(r => r.WorkflowId)
			   .OnDelete(DeleteBehavior.Cascade); // Foreign key property on Remediation entity
	}
}
