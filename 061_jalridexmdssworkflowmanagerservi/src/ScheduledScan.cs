/*
 * Entity describing a recurring scan of one storage under one workflow. A recurrence type is
 * combined with the interval fields, weekdays or day of month that apply to it, and the last and
 * next run times track progress. Scans created from the schedule link back through Scans.
 */
using jalridex.mdcs.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class ScheduledScan : IAuditable, IMultiTenant
{
    public required string Id { get; init; }

    public required string WorkflowId { get; init; }

    public required string StorageId { get; init; }

    public required string UserId { get; init; }

    public required string Name { get; init; }

    public MessagePriority Priority { get; init; }

    public DateTime? CreatedAt { get; set; }

    public DateTime? LastUpdated { get; set; }

    public string TenantId { get; init; }

    /// <summary>
    /// Required yet nullable: callers must assign it explicitly, and null is an allowed value.
    /// </summary>
    public required DateTime? LastScanTime { get; init; }

    public required DateTime NextScanTime { get; init; }

    /// <summary>
    /// Settable after construction, unlike most other fields here.
    /// </summary>
    public string ScanPartition { get; set; }

    public string AdditionalProperties { get; init; }

    public required RecurrencePatternType RecurrenceType { get; init; }

    public DateTime? StartDate { get; init; }

    public DateTime? TimeToStart { get; init; }

    public int? EveryNumberOfMinutes { get; init; }

    public int? EveryNumberOfHours { get; init; }

    public int? EveryNumberOfDays { get; init; }

    /// <summary>
    /// Has a public setter, unlike the other interval fields, so it can change after the object is
    /// built.
    /// </summary>
    public int? EveryNumberOfWeeks { get; set; }

    public int? EveryNumberOfMonths { get; init; }

    public IList<DayOfWeek> DaysOfWeek { get; init; }

    public int? DayOfMonth { get; init; }

    public bool AvoidConcurrentScheduleRuns { get; init; }

    public Workflow Workflow { get; init; }

    /// <summary>
    /// Starts as an empty list so scans can be added without a null check.
    /// </summary>
    public ICollection<Scan> Scans { get; init; } = new List<Scan>();
}
