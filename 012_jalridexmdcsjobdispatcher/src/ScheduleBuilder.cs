using jalridex.mdss.core.infrastructure;
using Quartz;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Repeats a scan schedule at its recurrence interval in UTC calendar units; TriggerBuilder sets the
/// first fire time. A weekly schedule has one such trigger per day of week.
/// </summary>
internal sealed class ScheduleBuilder : IScheduleBuilder
{
    public Quartz.IScheduleBuilder BuildSchedule(ScheduledScanDto scanSchedule)
    {
        var pattern = scanSchedule.RecurrencePattern;
        var (interval, unit) = pattern.Type switch
        {
            RecurrencePatternDto.RecurrencePatternType.Minutely => (pattern.MinutelyRecurrence?.EveryNumberOfMinutes ?? 1, IntervalUnit.Minute),
            RecurrencePatternDto.RecurrencePatternType.Hourly => (pattern.HourlyRecurrence?.EveryNumberOfHours ?? 1, IntervalUnit.Hour),
            RecurrencePatternDto.RecurrencePatternType.Daily => (pattern.DailyRecurrence?.EveryNumberOfDays ?? 1, IntervalUnit.Day),
            RecurrencePatternDto.RecurrencePatternType.Weekly => (pattern.WeeklyRecurrence?.EveryNumberOfWeeks ?? 1, IntervalUnit.Week),
            RecurrencePatternDto.RecurrencePatternType.Monthly => (pattern.MonthlyRecurrence?.EveryNumberOfMonths ?? 1, IntervalUnit.Month),
            _ => throw new ArgumentOutOfRangeException(nameof(scanSchedule), pattern.Type, "Unknown recurrence pattern")
        };

        return CalendarIntervalScheduleBuilder.Create()
            .WithInterval(interval, unit)
            .InTimeZone(TimeZoneInfo.Utc)
            .WithMisfireHandlingInstructionDoNothing();
    }
}
