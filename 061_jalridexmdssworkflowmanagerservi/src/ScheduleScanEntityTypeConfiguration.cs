/*
 * Maps ScheduledScan to the "scheduled_scans" table for Entity Framework Core. It sets the columns
 * for the recurrence settings and run times, stores the free-form properties and the weekday list
 * as jsonb, and links each schedule to its workflow and to the scans it produced.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entity Configs")]
internal class ScheduleScanEntityTypeConfiguration : IEntityTypeConfiguration<ScheduledScan>
{
    public void Configure(EntityTypeBuilder<ScheduledScan> builder)
    {
        builder.ToTable("scheduled_scans");
        builder.HasKey(e => e.Id);

        builder.Property(e => e.Id);
        builder.Property(e => e.WorkflowId);
        builder.Property(e => e.StorageId);
        builder.Property(e => e.UserId);
        builder.Property(e => e.Name);
        builder.Property(e => e.Priority);
        builder.Property(b => b.CreatedAt).IsRequired();
        builder.Property(b => b.LastUpdated).IsRequired();
        builder.Property(f => f.TenantId);
        builder.Property(e => e.LastScanTime);
        builder.Property(e => e.NextScanTime);
        builder.Property(e => e.ScanPartition);
        // AdditionalProperties is a string on the entity, so the text it holds must be valid JSON
        // for the jsonb column to accept it.
        builder.Property(e => e.AdditionalProperties).HasColumnType("jsonb");
        builder.Property(e => e.RecurrenceType);
        builder.Property(e => e.StartDate);
        builder.Property(e => e.TimeToStart);
        builder.Property(e => e.EveryNumberOfMinutes);
        builder.Property(e => e.EveryNumberOfHours);
        builder.Property(e => e.EveryNumberOfDays);
        builder.Property(e => e.EveryNumberOfWeeks);
        builder.Property(e => e.EveryNumberOfMonths);
        // The database column is not nullable and defaults to true.
        builder.Property(e => e.AvoidConcurrentScheduleRuns).HasDefaultValue(true).IsRequired();
        // The list of weekdays is stored as one jsonb document instead of a separate table.
        builder.Property(e => e.DaysOfWeek).HasColumnType("jsonb");
        builder.Property(e => e.DayOfMonth);

        // No delete behavior is set, so Entity Framework's default for this foreign key decides
        // what happens to schedules when their workflow is deleted.
        builder.HasOne<Workflow>(s => s.Workflow)
            .WithMany(w => w.ScheduledScans)
            .HasForeignKey(s => s.WorkflowId);

        // Same relationship as in ScanEntityTypeConfiguration, which adds SetNull on delete; both
        // declarations must agree.
        builder.HasMany(s => s.Scans)
            .WithOne(sn => sn.ScheduleScan)
            .HasForeignKey(s => s.ScanScheduleId);
    }
}
