/*
 * Defines the certificate record and its mapping to the certificates table, keyed by the string
 * Id. Every property except the two audit timestamps is init-only. A loaded certificate can
 * therefore change only its timestamps, and any other change means building a new instance.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class Certificate : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    public required string Name { get; init; }

    public required CertificateType Type { get; init; }

    public required string Hash { get; init; }

    public required bool IsApplied { get; init; }
    
    public DateTime? CreatedAt { get; set; }
    
    public DateTime? LastUpdated { get; set; }

    /// <summary>
    /// The null-forgiving default leaves this null until an object initializer supplies a tenant.
    /// </summary>
    public string TenantId { get; init; } = null!;
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class CertificateEntityTypeConfiguration : IEntityTypeConfiguration<Certificate>
{
    public void Configure(EntityTypeBuilder<Certificate> builder)
    {
        builder.ToTable("certificates");

        // Primary key
        builder.HasKey(u => u.Id);

        // Properties' name and type
        builder.Property(u => u.Name);

        builder.Property(u => u.Type);

        builder.Property(u => u.Hash);

        builder.Property(u => u.IsApplied);
        builder.Property(b => b.CreatedAt);
        builder.Property(b => b.LastUpdated);
        builder.Property(u => u.TenantId);
    }
}
