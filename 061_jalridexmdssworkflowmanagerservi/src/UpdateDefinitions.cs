/*
 * Supplies reusable set-property expressions for EF Core bulk updates of Scan and ScheduledScan
 * rows. Each method captures its argument inside a lambda over SetPropertyCalls, so nothing is
 * written when it is called. Callers chain several of them into a single ExecuteUpdate statement
 * instead of loading and saving entities.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Single-column scan updates, combined by the scan handlers into one ExecuteUpdate.
/// </summary>
internal static class ScanUpdateDefinitions
{
    /// <summary>
    /// The value is captured in the expression tree, so EF Core sends it with the update statement;
    /// building the expression alone changes no row.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> ScanningState(ScanningState scanningState) =>
        calls => calls.SetProperty(scan => scan.ScanningState, scanningState);

    public static Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> DiscoveryState(DiscoveryState discoveryState) =>
        calls => calls.SetProperty(scan => scan.DiscoveryState, discoveryState);

    public static Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> StopTime(DateTime stopTime) =>
        calls => calls.SetProperty(scan => scan.StopTime, stopTime);

    /// <summary>
    /// Writes only RealTimeIsEnabled; the real-time handling type and start date keep their stored
    /// values.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<Scan>, SetPropertyCalls<Scan>>> RtpStatus(bool isEnabled) =>
        calls => calls.SetProperty(scan => scan.RealTimeIsEnabled, isEnabled);
}

/// <summary>
/// Scheduled-scan updates: the whole schedule from a converted DTO, or one of its run times.
/// </summary>
internal static class ScanScheduleUpdateDefinitions
{
    /// <summary>
    /// Writes every listed column from the given object as it stands, so a property left unset on
    /// it overwrites the stored column with that unset value. LastScanTime is not in the list and
    /// keeps its stored value; it has its own definition below.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<ScheduledScan>, SetPropertyCalls<ScheduledScan>>> UpdateScanScheduleUpdateDefinition(ScheduledScan scheduledScan) =>
        calls => calls
            .SetProperty(s => s.WorkflowId, scheduledScan.WorkflowId)
            .SetProperty(s => s.StorageId, scheduledScan.StorageId)
            .SetProperty(s => s.Name, scheduledScan.Name)
            .SetProperty(s => s.Priority, scheduledScan.Priority)
            .SetProperty(s => s.NextScanTime, scheduledScan.NextScanTime)
            .SetProperty(s => s.ScanPartition, scheduledScan.ScanPartition)
            .SetProperty(s => s.AdditionalProperties, scheduledScan.AdditionalProperties)
            .SetProperty(s => s.RecurrenceType, scheduledScan.RecurrenceType)
            .SetProperty(s => s.StartDate, scheduledScan.StartDate)
            .SetProperty(s => s.TimeToStart, scheduledScan.TimeToStart)
            .SetProperty(s => s.EveryNumberOfMinutes, scheduledScan.EveryNumberOfMinutes)
            .SetProperty(s => s.EveryNumberOfHours, scheduledScan.EveryNumberOfHours)
            .SetProperty(s => s.EveryNumberOfDays, scheduledScan.EveryNumberOfDays)
            .SetProperty(s => s.EveryNumberOfWeeks, scheduledScan.EveryNumberOfWeeks)
            .SetProperty(s => s.EveryNumberOfMonths, scheduledScan.EveryNumberOfMonths)
            .SetProperty(s => s.DaysOfWeek, scheduledScan.DaysOfWeek)
            .SetProperty(s => s.DayOfMonth, scheduledScan.DayOfMonth)
            .SetProperty(s => s.AvoidConcurrentScheduleRuns, scheduledScan.AvoidConcurrentScheduleRuns);

    /// <summary>
    /// Sets only LastScanTime, leaving the rest of the schedule untouched.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<ScheduledScan>, SetPropertyCalls<ScheduledScan>>> ScanScheduleLastScanTime(DateTime lastScanTime) =>
        calls => calls.SetProperty(s => s.LastScanTime, lastScanTime);

    /// <summary>
    /// Sets only NextScanTime, which the full schedule definition above also writes.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<ScheduledScan>, SetPropertyCalls<ScheduledScan>>> ScanScheduleNextScanTime(DateTime nextScanTime) =>
        calls => calls.SetProperty(s => s.NextScanTime, nextScanTime);
}
