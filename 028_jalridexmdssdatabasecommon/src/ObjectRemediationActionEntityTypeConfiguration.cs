/*
 * Maps ObjectRemediationAction to the object_remediation_actions table. It stores the exception
 * list as jsonb and indexes actions by file with state and type. Each action is deleted together
 * with its File.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ObjectRemediationActionEntityTypeConfiguration : IEntityTypeConfiguration<ObjectRemediationAction>
{
    public void Configure(EntityTypeBuilder<ObjectRemediationAction> builder)
    {
        builder.ToTable("object_remediation_actions");

        builder.HasKey(o => o.Id);

        builder.Property(o => o.Id);
        builder.Property(o => o.ObjectActionType);
        builder.Property(o => o.ObjectActionState);
        // smallint, so CdrObjectState values must fit in -32768 to 32767; null is allowed.
        builder.Property(o => o.CdrObjectState).HasColumnType("smallint");
        builder.Property(o => o.Exceptions).HasColumnType("jsonb");
        builder.Property(o => o.FileId);
        builder.Property(o => o.FileScanCompletedTime);

        builder.Property(f => f.TenantId);
        
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(b => b.CreatedAt).IsRequired();

        builder.HasIndex(o => o.Id);
        // Both indexes start with FileId. The first covers file plus state filters, and the second
        // adds the action type between them.
        builder.HasIndex(o => new { o.FileId, o.ObjectActionState });
        builder.HasIndex(o => new { o.FileId, o.ObjectActionType, o.ObjectActionState });

        // Cascade: deleting the File row removes its remediation actions.
        builder
            .HasOne(o => o.File)
            .WithMany(f => f.ObjectRemediationActions)
            .HasForeignKey(o => new { o.FileId, o.FileScanCompletedTime })
            .OnDelete(DeleteBehavior.Cascade);
    }
}
