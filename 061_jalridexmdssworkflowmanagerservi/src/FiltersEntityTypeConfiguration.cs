/*
 * Maps Filters to the workflow_filters table, gives the bound columns database defaults and links
 * each row to exactly one Workflow.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class FiltersEntityTypeConfiguration : IEntityTypeConfiguration<Filters>
{
	private const long DefaultMaxSize = 109951162777600;

	public void Configure(EntityTypeBuilder<Filters> builder)
	{
		builder.ToTable("workflow_filters");

		builder.HasKey(f => f.Id);

		// EF Core leaves a property out of the insert while it still holds its CLR default, so the
		// column default applies instead. For example, a Filters saved with MaximumSize set to 0
		// is stored with DefaultMaxSize.
		builder.Property(f => f.MinimumSize).HasDefaultValue(0L).IsRequired();
		builder.Property(f => f.MaximumSize).HasDefaultValue(DefaultMaxSize).IsRequired();
		builder.Property(f => f.MinimumDateTime).HasDefaultValue(DateTime.MinValue).IsRequired();
		builder.Property(f => f.MaximumDateTime).HasDefaultValue(DateTime.MaxValue).IsRequired();
		// Both audit columns are non-null even though the entity properties are nullable, so they
		// must hold values before a save.
		builder.Property(b => b.CreatedAt).IsRequired();
		builder.Property(b => b.LastUpdated).IsRequired();

		builder.Property(f => f.TenantId);

		// Configure one-to-one relationship with Workflow
		builder.HasOne(f => f.Workflow)
			   .WithOne(f => f.Filters)
			   .HasForeignKey<Filters>(f => f.WorkflowId); // Foreign key property on Filters entity
	}
}
