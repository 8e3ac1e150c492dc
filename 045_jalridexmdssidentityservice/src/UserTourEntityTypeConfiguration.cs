using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents the entity type configuration for the UserTour entity.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class UserTourEntityTypeConfiguration : IEntityTypeConfiguration<UserTour>
{
    /// <summary>
    /// Configures the properties and constraints for the <see cref="UserTour"/> entity.
    /// </summary>
    /// <param name="builder">The entity type builder for the <see cref="UserTour"/> entity.</param>
    public void Configure(EntityTypeBuilder<UserTour> builder)
    {
        builder.ToTable("user_tours");

        builder.HasKey(u => u.Id);

        // Foreign key to users.Id; a tour cannot exist without its user.
        builder.Property(u => u.UserId).IsRequired();

        builder.Property(u => u.TourType).IsRequired();

        builder.Property(u => u.FinalizedDate).IsRequired();

        builder.Property(u => u.CreatedAt).IsRequired();

        // Required in the database although nullable in the entity, so it must be set before
        // saving.
        builder.Property(u => u.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);

        // Deleting a user also deletes all of that user's tour rows, so tours never outlive their
        // user.
        builder.HasOne(u => u.User)
            .WithMany(u => u.UserTours)
            .HasForeignKey(u => u.UserId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
