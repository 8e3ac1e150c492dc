/*
 * Holds a tenant's retention settings and maps them to retentions_config. The settings are a plain
 * day count for audit data plus two enable-and-days blocks, one for reports and one for
 * RtpHistory. Each ReportRetention block is stored whole in its own jsonb column, so IsEnabled and
 * RetentionDays never become separate table columns.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
[Serializable]
public sealed class RetentionConfig : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    /// <summary>
    /// Whole days; nothing in the class or the mapping checks the range, so zero or negative values
    /// reach the database unchanged.
    /// </summary>
    public required int RetentionAuditDays { get; init; }

    public required ReportRetention ReportRetentionConfiguration { get; init; }

    public required ReportRetention RtpHistoryRetentionConfiguration { get; init; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string? TenantId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
[Serializable]
public sealed class ReportRetention
{
    /// <summary>
    /// RetentionDays is stored whatever this flag is, because the class does not tie the two values
    /// together.
    /// </summary>
    public required bool IsEnabled { get; init; }

    public required int RetentionDays { get; init; }
}

// ReSharper disable once InconsistentNaming
[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class RetentionsConfigEntityTypeConfiguration : IEntityTypeConfiguration<RetentionConfig>
{
    public void Configure(EntityTypeBuilder<RetentionConfig> builder)
    {
        builder.ToTable("retentions_config");
        builder.HasKey(u => u.Id);
        builder.Property(u => u.RetentionAuditDays).IsRequired();
        builder.Property(u => u.ReportRetentionConfiguration).HasColumnType("jsonb").IsRequired();
        builder.Property(u => u.RtpHistoryRetentionConfiguration).HasColumnType("jsonb").IsRequired();

        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);
    }
}
