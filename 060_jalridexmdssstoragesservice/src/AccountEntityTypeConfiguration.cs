/*
 * Maps AccountSql to the accounts table with Id as key. Every column is required except VendorType
 * and TenantId. One account links to many storages, and Name gets a non-unique index.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class AccountEntityTypeConfiguration : IEntityTypeConfiguration<AccountSql>
{
    public void Configure(EntityTypeBuilder<AccountSql> builder)
    {
        builder.ToTable("accounts");

        builder.HasKey(u => u.Id);

        builder.Property(b => b.Id).IsRequired();
        builder.Property(u => u.Name).IsRequired();
        builder.Property(u => u.Description).IsRequired();
        builder.Property(u => u.Credentials).IsRequired();
        builder.Property(u => u.ProtocolType).IsRequired();
        builder.Property(u => u.VendorType);
        builder.Property(u => u.AutoDiscovery).IsRequired();
        builder.Property(u => u.AutodiscoveryDestinationGroupId).IsRequired();
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(u => u.TenantId);

        builder
            .HasMany(a => a.Storages)
            .WithOne(st => st.Account);

        // Names are indexed for lookup but may repeat; AccountRepository.GetByName then returns
        // the match with the greatest Id.
        builder
            .HasIndex(u => u.Name)
            .IsUnique(false);
    }
}
