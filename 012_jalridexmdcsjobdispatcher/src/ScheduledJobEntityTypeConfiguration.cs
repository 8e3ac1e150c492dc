using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
internal sealed class ScheduledJobEntityTypeConfiguration : IEntityTypeConfiguration<ScheduledJob>
{
    /// <summary>
    /// The partial unique expression index that the ON CONFLICT target of TryAddSingleton names; the
    /// model cannot express it, so it is created at start.
    /// </summary>
    internal const string PendingSingletonIndexSql = """
        CREATE UNIQUE INDEX IF NOT EXISTS "IX_scheduled_jobs_pending_singleton"
        ON scheduled_jobs ("JobName", COALESCE("TenantId", '')) WHERE "IsSingleton" = true AND "Status" = 0
        """;

    public void Configure(EntityTypeBuilder<ScheduledJob> builder)
    {
        // Maps to the scheduled_jobs table rather than a name derived from the class.
        builder.ToTable("scheduled_jobs");

        // Primary Key
        builder.HasKey(u => u.Id);

        // Other properties
        builder.Property(u => u.CallerServiceName);
        builder.Property(u => u.JobName);
        // Stored as jsonb, so PostgreSQL rejects a payload that is not valid JSON.
        builder.Property(u => u.Payload).HasColumnType("jsonb");
        builder.Property(u => u.CallbackQueue);
        // The enum is stored as its number in a smallint, so existing enum values must keep their
        // numbers.
        builder.Property(u => u.Status).HasColumnType("smallint");
        builder.Property(u => u.RetryCount);
        builder.Property(u => u.MaxRetries);
        builder.Property(u => u.TtlSeconds);
        builder.Property(u => u.IsSingleton);
        builder.Property(u => u.TriggeredAt);
        builder.Property(u => u.CompletedAt);
        builder.Property(u => u.ErrorMessage);
        // Raw inserts leave it out, so the column needs its default.
        builder.Property(u => u.CompletionTriggered).HasDefaultValue(false);

        // Audit info
        builder.Property(b => b.CreatedAt).IsRequired();
        // Both audit dates are NOT NULL in the schema even though the properties are nullable, so
        // they must be filled before saving.
        builder.Property(b => b.LastUpdated).IsRequired();

        builder.Property(u => u.TenantId);

        // Serves lookups by job name within a tenant and status.
        builder.HasIndex(u => new { u.JobName, u.TenantId, u.Status });
        // Serves scans of jobs in a status ordered by creation time.
        builder.HasIndex(u => new { u.Status, u.CreatedAt });
    }
}
