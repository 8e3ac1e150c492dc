/*
 * Maps ExternalLogger to the external_loggers table with Id as primary key, stores
 * ConnectionSettings in a PostgreSQL jsonb column, and marks CreatedAt and LastUpdated as
 * required; the other listed properties keep Entity Framework Core's default column mapping.
 */
using System.Text.Json;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

internal sealed class ExternalLoggerEntityTypeConfiguration : IEntityTypeConfiguration<ExternalLogger>
{
    /// <inheritdoc/>
    public void Configure(EntityTypeBuilder<ExternalLogger> builder)
    {
        builder.ToTable("external_loggers");

        builder.HasKey(u => u.Id);

        builder.Property(b => b.Id);
        builder.Property(u => u.IsEnabled);
        builder.Property(u => u.LoggerType);
        builder.Property(u => u.ConnectionSettings).HasColumnType("jsonb");
        builder.Property(u => u.CreatedAt).IsRequired();
        builder.Property(u => u.LastUpdated).IsRequired();
        builder.Property(u => u.TenantId);
    }
}
