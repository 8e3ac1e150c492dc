/*
 * Maps ScanInstance to the scan_instances table, keyed by Id, with a required foreign key to its
 * scan pool.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanInstanceEntityTypeConfiguration : IEntityTypeConfiguration<ScanInstance>
{
    public void Configure(EntityTypeBuilder<ScanInstance> builder)
    {
        builder.ToTable("scan_instances");
        builder.HasKey(u => u.Id);

        builder.Property(u => u.Id).IsRequired();
        builder.Property(u => u.ScanPoolId).IsRequired();
        builder.Property(u => u.Url).IsRequired();
        builder.Property(u => u.ApiKey);
        // Stored as a PostgreSQL interval column.
        builder.Property(u => u.Timeout).HasColumnType("interval").IsRequired();
        builder.Property(u => u.ScanInstanceType).IsRequired();
        // These are nullable in the class but required in the table, so both timestamps must be
        // set before a row is saved.
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(u => u.TenantId);

        // One pool has many instances, joined on ScanPoolId.
        builder.HasOne(f => f.ScanPool)
            .WithMany(f => f.ScanInstances)
            .HasForeignKey(f => f.ScanPoolId);
    }
}
