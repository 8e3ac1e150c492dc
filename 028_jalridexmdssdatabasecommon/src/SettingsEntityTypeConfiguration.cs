/*
 * Maps per-tenant key/value settings to the settings table. It also declares PostgreSqlVersion and
 * EncryptionKeySql as plain result classes, which no mapping here binds to a table. Settings rows
 * are keyed by Id, so this mapping does not make Key unique.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
[Serializable]
public sealed class Settings : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    public required string Key { get; set; }

    /// <summary>
    /// This text goes into a jsonb column, so it must be valid JSON. A bare word such as abc has to
    /// be written as "abc" with quotes, or PostgreSQL rejects it.
    /// </summary>
    public required string Value { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string? TenantId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class PostgreSqlVersion
{
    public string Version { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class EncryptionKeySql
{
    public required string Value { get; set; }

    public required DateTime CreatedAt { get; set; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class SettingsEntityTypeConfiguration : IEntityTypeConfiguration<Settings>
{
    public void Configure(EntityTypeBuilder<Settings> builder)
    {
        builder.ToTable("settings");
        builder.HasKey(u => u.Id);
        builder.Property(u => u.Key).IsRequired();
        builder.Property(u => u.Value).HasColumnType("jsonb").IsRequired();

        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);
    }
}
