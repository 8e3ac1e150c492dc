/*
 * Maps ObjectIdentityAction to the object_identity_actions table. Each action is tied to its
 * owning identity and, optionally, to a linked identity, both through composite Id and hash keys.
 * Indexes support lookups by identity hash and by date within a tenant.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ObjectIdentityActionEntityTypeConfiguration : IEntityTypeConfiguration<ObjectIdentityAction>
{
    public void Configure(EntityTypeBuilder<ObjectIdentityAction> builder)
    {
        builder.ToTable("object_identity_actions");

        builder.HasKey(o => o.Id);

        builder.Property(o => o.Id);
        builder.Property(o => o.ObjectIdentityId);
        builder.Property(o => o.ObjectIdentityHash);
        builder.Property(o => o.LinkedObjectIdentityId);
        builder.Property(o => o.LinkedObjectIdentityHash);
        builder.Property(o => o.ActionCategory);
        builder.Property(o => o.Date);
        builder.Property(o => o.Path);
        builder.Property(o => o.Remediation);

        builder.Property(f => f.TenantId);
        
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(b => b.CreatedAt).IsRequired();

        builder.HasIndex(o => o.Id);
        // Lets queries find actions by hash without the Id part of the composite foreign key.
        builder.HasIndex(o => o.ObjectIdentityHash);
        // The date comes first, so date range queries can use this index even without a tenant
        // filter.
        builder.HasIndex(o => new { o.Date, o.TenantId });

        // Deleting an identity deletes the actions it owns.
        builder
            .HasOne(o => o.ObjectIdentity)
            .WithMany(o => o.ObjectIdentityActions)
            .HasForeignKey(o => new { o.ObjectIdentityId, o.ObjectIdentityHash })
            .OnDelete(DeleteBehavior.Cascade);

        // This also cascades. Deleting identity (A, h1) removes the actions of other identities
        // that link to (A, h1), not just the actions A owns. ObjectIdentityEntityTypeConfiguration
        // describes the same relationship without a delete behaviour.
        builder
            .HasOne(o => o.LinkedObjectIdentity)
            .WithMany(o => o.LinkedObjectIdentityActions)
            .HasForeignKey(o => new { o.LinkedObjectIdentityId, o.LinkedObjectIdentityHash })
            .OnDelete(DeleteBehavior.Cascade);
    }
}
