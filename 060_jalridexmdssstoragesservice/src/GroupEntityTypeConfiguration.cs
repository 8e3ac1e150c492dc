/*
 * Maps GroupSql to the groups table with Id as key. Every column is required except TenantId. One
 * group links to many storages, and Name gets a non-unique index.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class GroupEntityTypeConfiguration : IEntityTypeConfiguration<GroupSql>
{
    public void Configure(EntityTypeBuilder<GroupSql> builder)
    {
        builder.ToTable("groups");

        builder.HasKey(u => u.Id);
        builder.Property(b => b.Id).IsRequired();
        builder.Property(u => u.Name).IsRequired();
        builder.Property(u => u.Description).IsRequired();
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(u => u.TenantId);

        // This is the same relationship that StorageEntityTypeConfiguration sets from the storage
        // side, with GroupId as the foreign key.
        builder
            .HasMany(g => g.Storages)
            .WithOne(st => st.Group);
        
        builder
            .HasIndex(u => u.Name)
            .IsUnique(false);
    }
}
