/*
 * Defines a tenant as an id plus a customer name and maps it to tenants_config. Unlike the other
 * entities here, it is not IMultiTenant and has no TenantId column.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public sealed class Tenant : IAuditable
{
    public required string Id { get; init; }

    public required string CustomerName { get; init; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal sealed class TenantsEntityTypeConfiguration : IEntityTypeConfiguration<Tenant>
{
    public void Configure(EntityTypeBuilder<Tenant> builder)
    {
        builder.ToTable("tenants_config");
        builder.HasKey(u => u.Id);
        // CustomerName is required, but this mapping adds no unique index, so two tenants may
        // share a name.
        builder.Property(u => u.CustomerName).IsRequired();

        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
    }
}
