/*
 * Stores one set of engine descriptions per CoreEnginesHash in core_engines_information. The whole
 * Engines collection is serialized into a single jsonb column rather than a child table. Scan
 * results reference a row by that hash, so many results can share one engine set.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

public class CoreEnginesInformation : IAuditable, IMultiTenant
{
    // CoreEnginesHash is a unique identifier for the collection of engines
    public required string CoreEnginesHash { get; init; }
    public IEnumerable<CoreEngine> Engines { get; init; } = [];
    
    public string TenantId { get; init; } = null!;
    public DateTime? LastUpdated { get; set; }
    public DateTime? CreatedAt { get; set; }
}

internal sealed class CoreEnginesInformationEntityTypeConfiguration : IEntityTypeConfiguration<CoreEnginesInformation>
{
    public void Configure(EntityTypeBuilder<CoreEnginesInformation> builder)
    {
        builder.ToTable("core_engines_information");

        // Primary key
        builder.HasKey(c => c.CoreEnginesHash);

        // Properties' name and type
        builder.Property(c => c.CoreEnginesHash);
        builder.Property(c => c.Engines).HasColumnType("jsonb");
        builder.Property(c => c.TenantId);
        // IsRequired makes both timestamp columns NOT NULL although the properties are nullable,
        // so they must be set before saving.
        builder.Property(c => c.LastUpdated).IsRequired();
        builder.Property(c => c.CreatedAt).IsRequired();
    }
}
