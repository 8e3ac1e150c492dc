/*
 * Defines the per-tenant onboarding record and maps it to the onboarding table, keyed by Id. The
 * record says whether onboarding has finished and whether the EULA was agreed, and also carries
 * audit timestamps and a tenant column.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class Onboarding : IAuditable, IMultiTenant
{
    public required string Id { get; set; }

    public required bool IsOnboardingDone { get; set; }

    public required bool IsEulaAgreed { get; set; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    /// <summary>
    /// Init-only, so the tenant is fixed once the object has been created.
    /// </summary>
    public string? TenantId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class OnboardingEntityTypeConfiguration : IEntityTypeConfiguration<Onboarding>
{
    public void Configure(EntityTypeBuilder<Onboarding> builder)
    {
        builder.ToTable("onboarding");
        builder.HasKey(u => u.Id);
        builder.Property(u => u.IsOnboardingDone).IsRequired();
        builder.Property(u => u.IsEulaAgreed).IsRequired();

        // Both audit timestamps are nullable on the class but mapped as required, so each must
        // hold a value before saving, or the database rejects the row.
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);
    }
}
