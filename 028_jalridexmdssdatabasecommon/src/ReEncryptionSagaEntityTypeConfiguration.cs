/*
 * Models a per-tenant re-encryption saga mapped to re_encryption_sagas. The saga has an overall
 * status, a start time and a list of services that each report their own status. That list is kept
 * inside the saga row as one jsonb value, not as a related table.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class ReEncryptionSaga : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    public ReEncryptionSagaStatus Status { get; set; }

    /// <summary>
    /// Starts as an empty list, so callers can add entries without a null check.
    /// </summary>
    public ICollection<ReEncryptionSagaCompletedService> CompletedServices { get; set; } =
        new List<ReEncryptionSagaCompletedService>();

    public DateTime StartTime { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string? TenantId { get; init; }
}

/// <summary>
/// One entry of CompletedServices; it has no key of its own because it is stored inside the saga's
/// jsonb column.
/// </summary>
public sealed class ReEncryptionSagaCompletedService
{
    public required string ServiceName { get; set; }

    public required ReEncryptionSagaStatus Status { get; set; }
}

internal sealed class ReEncryptionSagaEntityTypeConfiguration : IEntityTypeConfiguration<ReEncryptionSaga>
{
    public void Configure(EntityTypeBuilder<ReEncryptionSaga> builder)
    {
        builder.ToTable("re_encryption_sagas");
        builder.HasKey(u => u.Id);

        builder.Property(u => u.Id);
        builder.Property(u => u.Status);
        builder.Property(u => u.CompletedServices).HasColumnType("jsonb");
        builder.Property(u => u.StartTime);

        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);
    }
}
