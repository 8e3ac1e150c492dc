/*
 * Maps ObjectIdentity to the object_identity table with a composite key and smallint enum columns.
 * It also declares the principal side of its four relationships: scan results, files, owned
 * actions and linked actions. Each one uses the same two-part foreign key shape. Only the scan
 * result relationship sets its delete behaviour here.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class ObjectIdentityEntityTypeConfiguration : IEntityTypeConfiguration<ObjectIdentity>
{
    public void Configure(EntityTypeBuilder<ObjectIdentity> builder)
    {
        builder.ToTable("object_identity");

        // Any entity pointing here needs both parts. An Id alone matches several rows, for example
        // ("x", h1) and ("x", h2).
        builder.HasKey(o => new { o.Id, o.ObjectIdentityHash });

        builder.Property(o => o.Id);
        builder.Property(o => o.StorageId);
        builder.Property(o => o.LastModifiedTime);
        builder.Property(o => o.StorageObjectHash);
        builder.Property(o => o.Path);
        builder.Property(o => o.ObjectIdentityHash);
        // smallint holds -32768 to 32767, so enum values outside that range cannot be stored.
        builder.Property(s => s.ProcessingType).HasColumnType("smallint");
        builder.Property(b => b.Type).HasColumnType("smallint");

        builder.Property(f => f.TenantId);
        
        builder.Property(o => o.LastUpdated).IsRequired();
        builder.Property(o => o.CreatedAt).IsRequired();

        builder.HasIndex(o => o.Id);
        builder.HasIndex(o => o.ObjectIdentityHash);
        // Hash first, so this index also serves lookups by hash alone as well as by hash with
        // processing type.
        builder.HasIndex(o => new { o.ObjectIdentityHash, o.ProcessingType });

        builder
            .HasMany(o => o.ScanResults)
            .WithOne(o => o.ObjectIdentity)
            .HasForeignKey(s => new { s.ObjectIdentityId, s.ObjectIdentityHash })
            .OnDelete(DeleteBehavior.Cascade);

        // No OnDelete here, so the convention for this relationship applies, depending on whether
        // the File foreign key columns are nullable.
        builder
            .HasMany(o => o.Files)
            .WithOne(f => f.ObjectIdentity)
            .HasForeignKey(f => new { f.ObjectIdentityId, f.ObjectIdentityHash });
        
        // These two repeat the relationships from ObjectIdentityActionEntityTypeConfiguration,
        // which sets their cascade delete.
        builder
            .HasMany(oi => oi.ObjectIdentityActions)
            .WithOne(oia => oia.ObjectIdentity)
            .HasForeignKey(o => new { o.ObjectIdentityId, o.ObjectIdentityHash });
        
        builder
            .HasMany(oi => oi.LinkedObjectIdentityActions)
            .WithOne(oia => oia.LinkedObjectIdentity)
            .HasForeignKey(o => new { o.LinkedObjectIdentityId, o.LinkedObjectIdentityHash });
    }
}
