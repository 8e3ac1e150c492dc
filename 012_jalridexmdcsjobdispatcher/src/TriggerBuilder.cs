/*
 * Computes the first fire time for a recurring scan and wraps it in a Quartz trigger around a
 * schedule builder supplied by the caller. Build passes the scan to GetStartTime, which picks one
 * helper for each recurrence type. Each helper reads DateTime.UtcNow and lines runs up with the
 * scan's creation time: it keeps the creation second for minutely runs, the creation minute for
 * hourly runs, and the creation hour and minute for daily, weekly and monthly runs. Daily, weekly
 * and monthly runs start at an explicit start date and time instead when both are set. The helpers
 * share ItCanRunToday, IsDateValid and GetStartDate, and no state is kept between calls.
 */
using jalridex.mdss.core.infrastructure;
using Quartz;


namespace jalridex.mdcs.job.dispatcher;

internal sealed class TriggerBuilder : ITriggerBuilder
{

    /// <summary>
    /// The schedule builder sets the repeat rule, and this trigger only fixes when it first fires;
    /// every trigger built here gets priority 1. Only weekly patterns use the day of week.
    /// </summary>
    public ITrigger Build(Quartz.IScheduleBuilder scheduleBuilder, ScheduledScanDto scanSchedule, DayOfWeek dayOfWeek) => Quartz.TriggerBuilder.Create()
        .WithSchedule(scheduleBuilder)
        .StartAt(GetStartTime(scanSchedule, dayOfWeek))
        .WithPriority(1)
        .Build();

    /// <summary>
    /// A pattern type outside the five handled here throws ArgumentOutOfRangeException, so a new
    /// type needs its own case and helper.
    /// </summary>
    private static DateTime GetStartTime(ScheduledScanDto scanSchedule, DayOfWeek dayOfWeek) => scanSchedule.RecurrencePattern.Type switch
    {
        RecurrencePatternDto.RecurrencePatternType.Minutely => GetMinutelyStartTime(scanSchedule),
        RecurrencePatternDto.RecurrencePatternType.Hourly => GetHourlyStartTime(scanSchedule),
        RecurrencePatternDto.RecurrencePatternType.Daily => GetDailyStartTime(scanSchedule),
        RecurrencePatternDto.RecurrencePatternType.Weekly => GetWeeklyStartTime(scanSchedule, dayOfWeek),
        RecurrencePatternDto.RecurrencePatternType.Monthly => GetMonthlyStartTime(scanSchedule),
        _ => throw new ArgumentOutOfRangeException()
    };

    /// <summary>
    /// Returns the next minute on the interval grid, counted from the creation minute, at the
    /// creation second.
    /// </summary>
    private static DateTime GetMinutelyStartTime(ScheduledScanDto scanSchedule)
    {
        if (scanSchedule.RecurrencePattern.MinutelyRecurrence == null)
        {
            throw new ArgumentException($"Minutely recurrence pattern is not set");
        }

        TimeSpan diff = DateTime.UtcNow - scanSchedule.CreatedAt.AddTicks(-(scanSchedule.CreatedAt.Ticks % TimeSpan.TicksPerMinute));
        // Elapsed minutes are counted whole from the start of the creation minute, so an unfinished
        // minute is not counted before it begins on the clock. Created 10:00:00, now 10:07:40,
        // every 5: 7 minutes, mod is 2, and the next run is 3 minutes after the start date, or
        // after now if there is none, at the creation second (10:10:00). An interval of zero
        // throws DivideByZeroException here.
        int mod = (int)diff.TotalMinutes % scanSchedule.RecurrencePattern.MinutelyRecurrence.EveryNumberOfMinutes;
        // On a grid minute whose creation second has not come yet, the run stays in the current
        // minute: created 10:00:20, now 10:05:10, every 5 gives mod 0 and a run at 10:05:20.
        if (mod == 0)
        {
            if (DateTime.UtcNow.Second < scanSchedule.CreatedAt.Second)
            {
                return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, DateTime.UtcNow.Minute, scanSchedule.CreatedAt.Second, DateTimeKind.Utc);
            }
        }

        // When mod is 0 but the second has passed, the full interval is added, so the run moves
        // one whole interval ahead.
        var minutesToNextRun = scanSchedule.RecurrencePattern.MinutelyRecurrence.EveryNumberOfMinutes - mod;
        var nextRun = GetStartDate(scanSchedule.RecurrencePattern.StartDate).AddMinutes(minutesToNextRun);

        return new DateTime(nextRun.Year, nextRun.Month, nextRun.Day, nextRun.Hour, nextRun.Minute, scanSchedule.CreatedAt.Second, DateTimeKind.Utc);
    }
    /// <summary>
    /// Works like the minutely case one unit up: the grid is counted in hours from the creation
    /// hour, and runs fire at the creation minute with second 0.
    /// </summary>
    private static DateTime GetHourlyStartTime(ScheduledScanDto scanSchedule)
    {
        if (scanSchedule.RecurrencePattern.HourlyRecurrence == null)
        {
            throw new ArgumentException($"Hourly recurrence pattern is not set");
        }

        TimeSpan diff = DateTime.UtcNow - scanSchedule.CreatedAt.AddTicks(-(scanSchedule.CreatedAt.Ticks % TimeSpan.TicksPerHour));
        // Same count as the minutely case, in hours. Created 08:00, now 13:40, every 3: 5 hours,
        // mod is 2, and the run is 1 hour ahead at the creation minute (14:00); created 08:30,
        // now 14:10: 6 hours, mod is 0, and the run is at 14:30.
        int mod = (int)diff.TotalHours % scanSchedule.RecurrencePattern.HourlyRecurrence.EveryNumberOfHours;
        if (mod == 0)
        {
            // Only minutes are compared, so seconds are ignored, and a run in the current hour
            // lands on second 0.
            if (DateTime.UtcNow.Minute < scanSchedule.CreatedAt.Minute)
            {
                return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, DateTime.UtcNow.Hour, scanSchedule.CreatedAt.Minute, 0, DateTimeKind.Utc);
            }
        }

        var hoursToNextRun = scanSchedule.RecurrencePattern.HourlyRecurrence.EveryNumberOfHours - mod;
        var nextRun = GetStartDate(scanSchedule.RecurrencePattern.StartDate).AddHours(hoursToNextRun);

        return new DateTime(nextRun.Year, nextRun.Month, nextRun.Day, nextRun.Hour, scanSchedule.CreatedAt.Minute, 0, DateTimeKind.Utc);
    }
    /// <summary>
    /// Daily runs fire at the creation hour and minute every N days, counted from the creation day.
    /// </summary>
    private static DateTime GetDailyStartTime(ScheduledScanDto scanSchedule)
    {
        // This path needs both values. It returns that date and time as given, without comparing
        // them to now; a start date on its own is ignored, and the day grid is used.
        if (scanSchedule.RecurrencePattern.StartDate.HasValue &&
        scanSchedule.RecurrencePattern.TimeToStart.HasValue)
        {
            return new DateTime(
                scanSchedule.RecurrencePattern.StartDate.Value.Year,
                scanSchedule.RecurrencePattern.StartDate.Value.Month,
                scanSchedule.RecurrencePattern.StartDate.Value.Day,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Hour,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Minute,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Second,
                DateTimeKind.Utc);
        }

        if (scanSchedule.RecurrencePattern.DailyRecurrence == null)
        {
            throw new ArgumentException($"Daily recurrence pattern is not set");
        }

        TimeSpan diff = DateTime.UtcNow - scanSchedule.CreatedAt.Date;
        // Whole days are counted from the start of the creation day, so a day counts once it has
        // begun on the clock, and ItCanRunToday decides whether its run is still ahead.
        int mod = diff.Days % scanSchedule.RecurrencePattern.DailyRecurrence.EveryNumberOfDays;

        // A grid day whose creation hour and minute are still ahead runs today; otherwise a mod of
        // 0 falls through and a full interval is added.
        if (mod == 0 && ItCanRunToday(scanSchedule))
        {
            return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, scanSchedule.CreatedAt.Hour, scanSchedule.CreatedAt.Minute, 0, DateTimeKind.Utc);
        }

        // Adds the days left on the grid to now: created Monday 09:30, now Thursday 12:00, every 2
        // gives diff.Days of 3, mod 1, and a run on Friday at 09:30.
        var daysToNextRun = DateTime.UtcNow.AddDays(scanSchedule.RecurrencePattern.DailyRecurrence.EveryNumberOfDays - mod);

        return new DateTime(daysToNextRun.Year, daysToNextRun.Month, daysToNextRun.Day, scanSchedule.CreatedAt.Hour, scanSchedule.CreatedAt.Minute, 0, DateTimeKind.Utc);
    }

    private static DateTime GetWeeklyStartTime(ScheduledScanDto scanSchedule, DayOfWeek dayOfWeek)
    {
        // With both a start date and a time, the start is shifted forward onto the first
        // requested weekday on or after the start date.
        if (scanSchedule.RecurrencePattern.StartDate.HasValue &&
            scanSchedule.RecurrencePattern.TimeToStart.HasValue)
        {
            // Adding 7 before % keeps the difference in 0..6. A Friday start with Monday wanted
            // gives 3 and moves forward to the next Monday; a Monday start with Friday wanted
            // gives 4 and moves forward.
            var daysDifference = ((int)dayOfWeek - (int)scanSchedule.RecurrencePattern.StartDate.Value.DayOfWeek + 7) % 7;
            var startDate = scanSchedule.RecurrencePattern.StartDate.Value.AddDays(daysDifference);
            return new DateTime(
                startDate.Year,
                startDate.Month,
                startDate.Day,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Hour,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Minute,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Second,
                DateTimeKind.Utc);
        }

        // Without an explicit start, only the presence of the weekly pattern is checked, and the
        // run lands on the requested weekday at the creation hour and minute.
        if (scanSchedule.RecurrencePattern.WeeklyRecurrence == null)
        {
            throw new ArgumentException($"Weekly recurrence pattern is not set");
        }

        // Subtracting the enum values gives an int in -6..6, and C# % keeps the sign, so mod is
        // negative when the requested weekday comes later in the week.
        int mod = (DateTime.UtcNow.DayOfWeek - dayOfWeek) % 7;

        if (mod == 0 && ItCanRunToday(scanSchedule))
        {
            return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, scanSchedule.CreatedAt.Hour, scanSchedule.CreatedAt.Minute, 0, DateTimeKind.Utc);
        }

        // A mod of zero or more means the weekday has passed this week, so 7 - mod days reach it
        // next week; a negative mod means it is still ahead by -mod days. Wednesday with Monday
        // wanted gives mod 2 and 5 days; Monday with Friday wanted gives -4 and 4 days.
        int nextRun = mod >= 0 ? 7 : 0;

        var weeksToNextRun = DateTime.UtcNow.AddDays(nextRun - mod);

        return new DateTime(weeksToNextRun.Year, weeksToNextRun.Month, weeksToNextRun.Day, scanSchedule.CreatedAt.Hour, scanSchedule.CreatedAt.Minute, 0, DateTimeKind.Utc);
    }

    /// <summary>
    /// Monthly runs fall on DayOfMonth, cut down to the month's length, every N months counted from
    /// the creation month.
    /// </summary>
    private static DateTime GetMonthlyStartTime(ScheduledScanDto scanSchedule)
    {
        // The run is in the start month unless the start day is already past DayOfMonth, and then
        // it moves one month on: DayOfMonth 15 with a start on January 20 at 06:00 gives February
        // 15 at 06:00.
        if (scanSchedule.RecurrencePattern.StartDate.HasValue &&
            scanSchedule.RecurrencePattern.TimeToStart.HasValue &&
            scanSchedule.RecurrencePattern.MonthlyRecurrence != null)
        {
            DateTime startDate = new DateTime(
                scanSchedule.RecurrencePattern.StartDate.Value.Year,
                scanSchedule.RecurrencePattern.StartDate.Value.Month,
                IsDateValid(scanSchedule.RecurrencePattern.StartDate.Value.Year,
                            scanSchedule.RecurrencePattern.StartDate.Value.Month,
                            scanSchedule.RecurrencePattern.MonthlyRecurrence.DayOfMonth),
                scanSchedule.RecurrencePattern.TimeToStart.Value.Hour,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Minute,
                scanSchedule.RecurrencePattern.TimeToStart.Value.Second,
                DateTimeKind.Utc);

            // AddMonths also cuts the day down to the end of a shorter month: DayOfMonth 30 with a
            // start on January 31 gives January 30, then February 28 or 29.
            if (scanSchedule.RecurrencePattern.StartDate.Value.Day > scanSchedule.RecurrencePattern.MonthlyRecurrence.DayOfMonth)
            {
                startDate = startDate.AddMonths(1);
            }

            return startDate;
        }

        if (scanSchedule.RecurrencePattern.MonthlyRecurrence == null)
        {
            throw new ArgumentException($"Monthly recurrence pattern is not set");
        }

        // Counts calendar months between creation and now and ignores days: created March, now
        // June gives 3, and every 2 gives mod 1. An interval of zero throws DivideByZeroException.
        int mod = ((DateTime.UtcNow.Year - scanSchedule.CreatedAt.Year) * 12 + DateTime.UtcNow.Month - scanSchedule.CreatedAt.Month) % scanSchedule.RecurrencePattern.MonthlyRecurrence.EveryNumberOfMonths;

        if (mod == 0)
        {
            // In a grid month, the run is today only when today is DayOfMonth and the creation
            // hour and minute are still ahead.
            if (DateTime.UtcNow.Day == scanSchedule.RecurrencePattern.MonthlyRecurrence.DayOfMonth && ItCanRunToday(scanSchedule))
            {
                return new DateTime(
                DateTime.UtcNow.Year,
                DateTime.UtcNow.Month,
                DateTime.UtcNow.Day,
                scanSchedule.CreatedAt.Hour,
                scanSchedule.CreatedAt.Minute,
                0,
                DateTimeKind.Utc);
            }
        }
        // Earlier in a grid month the run falls later this month; if today is DayOfMonth but the
        // time has passed, neither block returns, and a full interval is added below.
        if (mod == 0)
        {
            if (DateTime.UtcNow.Day < scanSchedule.RecurrencePattern.MonthlyRecurrence.DayOfMonth)
            {
                return new DateTime(
                    DateTime.UtcNow.Year,
                    DateTime.UtcNow.Month,
                    IsDateValid(DateTime.UtcNow.Year, DateTime.UtcNow.Month, scanSchedule.RecurrencePattern.MonthlyRecurrence.DayOfMonth),
                    scanSchedule.CreatedAt.Hour,
                    scanSchedule.CreatedAt.Minute,
                    0,
                    DateTimeKind.Utc);
            }
        }

        // Moves ahead by the months left on the grid and keeps only year and month: created March,
        // now June 20, every 2, DayOfMonth 15 gives mod 1 and a run on July 15.
        var monthsToNextRun = DateTime.UtcNow.AddMonths(scanSchedule.RecurrencePattern.MonthlyRecurrence.EveryNumberOfMonths - mod);
        return new DateTime(
            monthsToNextRun.Year,
            monthsToNextRun.Month,
            IsDateValid(monthsToNextRun.Year, monthsToNextRun.Month, scanSchedule.RecurrencePattern.MonthlyRecurrence.DayOfMonth),
            scanSchedule.CreatedAt.Hour,
            scanSchedule.CreatedAt.Minute,
            0,
            DateTimeKind.Utc);
    }

    /// <summary>
    /// True while the current UTC hour and minute are earlier than the creation hour and minute;
    /// seconds are ignored, so during the creation minute itself the time counts as passed.
    /// </summary>
    private static bool ItCanRunToday(ScheduledScanDto scanSchedule)
    {
        return DateTime.UtcNow.Hour < scanSchedule.CreatedAt.Hour ||
                (DateTime.UtcNow.Hour == scanSchedule.CreatedAt.Hour && DateTime.UtcNow.Minute < scanSchedule.CreatedAt.Minute);
    }

    /// <summary>
    /// Cuts a day down to the month's length and returns it: 31 in April gives 30, and 30 in
    /// February 2024 gives 29. A day of zero or less comes back unchanged and makes the DateTime
    /// constructor throw.
    /// </summary>
    private static int IsDateValid(int year, int month, int day)
    {
        if (day > DateTime.DaysInMonth(year, month))
        {
            return DateTime.DaysInMonth(year, month);
        }
        return day;
    }

    /// <summary>
    /// Gives minutely and hourly runs their base time: the pattern's start date if it is set,
    /// otherwise the current UTC time.
    /// </summary>
    private static DateTime GetStartDate(DateTime? startDate)
    {
        return startDate ?? DateTime.UtcNow;
    }
}
