using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Represents the entity type configuration for the User entity.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class UserEntityTypeConfiguration : IEntityTypeConfiguration<User>
{
    /// <summary>
    /// Configures the properties and constraints for the <see cref="User"/> entity.
    /// </summary>
    /// <param name="builder">The entity type builder for the <see cref="User"/> entity.</param>
    /// <remarks>
    /// This method defines the table name, primary key, and various property constraints
    /// such as required fields, data types, and indexes for the <see cref="User"/> entity.
    /// </remarks>
    public void Configure(EntityTypeBuilder<User> builder)
    {

        builder.ToTable("users");

        builder.HasKey(u => u.Id);

        builder.Property(b => b.Id).IsRequired();

        builder.Property(u => u.FullName).IsRequired();

        builder.Property(u => u.UserName).IsRequired();

        builder.Property(u => u.Email).IsRequired();

        builder.Property(u => u.PasswordHash)
            .HasColumnType("bytea");

        builder.Property(u => u.PasswordSalt)
            .HasColumnType("bytea");

        // Stored as the enum's integer value, so reordering or renumbering the enum changes the
        // meaning of existing rows.
        builder.Property(u => u.PasswordHashAlgorithm)
            .HasConversion<int?>();

        builder.Property(u => u.Role)
            .IsRequired()
            .HasConversion<int>();

        // A zero default lets rows inserted without a delay pass the not-null rule.
        builder.Property(b => b.IncrementalLoginDelay).HasColumnType("interval").HasDefaultValue(TimeSpan.Zero).IsRequired();

        // DateTime.MinValue stands in for "never failed" because the column is not nullable.
        builder.Property(b => b.FailedLoginDate).HasDefaultValue(DateTime.MinValue).IsRequired();

        builder.Property(u => u.SsoUserId);

        // Required in the database although nullable in the entity, so saving with a null fails
        // unless it is filled in before the insert.
        builder.Property(u => u.CreatedAt).IsRequired();

        builder.Property(u => u.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);

        // Not unique, so lookups by user name can return more than one row, for example the same
        // name under different tenants.
        builder.HasIndex(u => u.UserName).IsUnique(false);

        // Not unique for the same reason as the user name index; two accounts may share an email.
        builder.HasIndex(u => u.Email).IsUnique(false);
    }
}
