/*
 * Maps MdssEvent to the events table, keyed by Id alone. The name, the properties and both audit
 * timestamps are required columns, and TenantId gets no extra constraint.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class EventsEntityTypeConfiguration : IEntityTypeConfiguration<MdssEvent>
{
    public void Configure(EntityTypeBuilder<MdssEvent> builder)
    {
        builder.ToTable("events");
        builder.HasKey(u => u.Id);

        // Stored as jsonb, so the database must be able to parse the string as JSON when it is
        // written.
        builder.Property(u => u.Properties).HasColumnType("jsonb").IsRequired();
        builder.Property(u => u.EventName).IsRequired();
        
        builder.Property(u => u.CreatedAt).IsRequired();
        builder.Property(u => u.LastUpdated).IsRequired();
        
        builder.Property(u => u.TenantId);
    }
}
