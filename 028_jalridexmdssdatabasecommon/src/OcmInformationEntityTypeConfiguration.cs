/*
 * Maps OcmInformation to the ocm table with Id as the key. It marks the connection, enrollment and
 * sync fields as required and leaves the tenant column at its conventional mapping.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class OcmInformationEntityTypeConfiguration : IEntityTypeConfiguration<OcmInformation>
{
    public void Configure(EntityTypeBuilder<OcmInformation> builder)
    {
        builder.ToTable("ocm");
        builder.HasKey(u => u.Id);

        builder.Property(u => u.ConnectionStatus).IsRequired();
        builder.Property(u => u.EnrollStatus).IsRequired();
        builder.Property(u => u.LastServerConnection).IsRequired();
        builder.Property(u => u.LastConfigurationSync).IsRequired();

        // IsRequired makes these audit columns NOT NULL, so both timestamps must be set before the
        // row is saved.
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);
    }
}
