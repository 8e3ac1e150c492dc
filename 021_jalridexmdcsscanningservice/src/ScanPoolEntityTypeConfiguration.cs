/*
 * Maps ScanPool to the scan_pools table, keyed by Id. The timestamps are required in the table
 * even though they are nullable in the class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal class ScanPoolEntityTypeConfiguration : IEntityTypeConfiguration<ScanPool>
{
    public void Configure(EntityTypeBuilder<ScanPool> builder)
    {
        builder.ToTable("scan_pools");
        builder.HasKey(u => u.Id);

        builder.Property(u => u.Id).IsRequired();
        builder.Property(u => u.Name).IsRequired();
        builder.Property(u => u.ScanPoolType).IsRequired();
        builder.Property(u => u.IsDefault).IsRequired();
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(u => u.TenantId);

        // This is the same one-to-many relationship as in the scan-instance configuration, seen
        // from the pool side; the foreign key ScanPoolId is declared there.
        builder.HasMany(f => f.ScanInstances)
            .WithOne(f => f.ScanPool);
    }
}
