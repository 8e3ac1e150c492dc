/*
 * Maps StorageSql to the storages table. Every column is required except StatusMessage,
 * DefaultWorkflowId and TenantId. Each storage belongs to one group and one account through
 * GroupId and AccountId, matching the HasMany sides in the group and account configurations. Three
 * indexes are added: a plain one on Name, a unique one on Name with TenantId, and a unique one on
 * ClientId.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class StorageEntityTypeConfiguration : IEntityTypeConfiguration<StorageSql>
{
    public void Configure(EntityTypeBuilder<StorageSql> builder)
    {
        builder.ToTable("storages");

        builder.HasKey(u => u.Id);

        builder.Property(b => b.Id).IsRequired();
        builder.Property(u => u.Name).IsRequired();
        builder.Property(u => u.ClientId).IsRequired();
        builder.Property(u => u.Source).IsRequired();
        builder.Property(u => u.StorageFunctionality).IsRequired();
        builder.Property(u => u.TypeName).IsRequired();
        builder.Property(u => u.CategoryType).IsRequired();
        builder.Property(u => u.ProtocolType).IsRequired();
        builder.Property(u => u.VendorType).IsRequired();
        builder.Property(u => u.Status).IsRequired();
        builder.Property(u => u.StatusMessage);
        builder.Property(b => b.GroupId).IsRequired();
        builder.Property(b => b.AccountId).IsRequired();
        builder.Property(b => b.DefaultWorkflowId);
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(u => u.TenantId);

        builder.HasOne(s => s.Group)
            .WithMany(g => g.Storages)
            .HasForeignKey(s => s.GroupId);

        builder.HasOne(s => s.Account)
            .WithMany(g => g.Storages)
            .HasForeignKey(s => s.AccountId);

        builder
            .HasIndex(u => new { u.Name })
            .IsUnique(false);

        // Two tenants may each have a storage with the same name, but one tenant cannot repeat a
        // name. The plain Name index above still serves lookups by name alone.
        builder
            .HasIndex(u => new { u.Name, u.TenantId }) // Assign unique {Name + TenantId}
            .IsUnique(true);

        // ClientId must be unique across the whole table, regardless of tenant.
        builder
            .HasIndex(u => u.ClientId)
            .IsUnique(true);
    }
}
