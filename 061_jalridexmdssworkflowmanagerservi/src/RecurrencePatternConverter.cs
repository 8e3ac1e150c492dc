/*
 * Rebuilds a recurrence pattern transport object from the flat recurrence fields of a stored
 * scheduled scan. Convert first checks the recurrence type, then calls one builder per recurrence
 * kind. Each builder returns an object only when the scan's type matches its kind and its required
 * fields are set, so at most one detail object is filled and the rest stay null. A missing scan or
 * an undefined type raises an error instead of returning a result.
 */
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service
{
    internal static class RecurrencePatternConverter
    {
        public static RecurrencePatternDto Convert(ScheduledScan scheduledScan = null)
        {
            // Enum.IsDefined rejects numeric values that have no named member, such as a type
            // stored from an out-of-range number. Calling with no argument gives null and takes
            // the same error path.
            if (scheduledScan != null && Enum.IsDefined(typeof(RecurrencePatternType), scheduledScan.RecurrenceType))
            {
                // The type is cast across the two enum types by its underlying number, so each
                // kind maps to the member with the same number in the other enum.
                return new RecurrencePatternDto
                {
                    Type = (jalridex.mdss.core.infrastructure.RecurrencePatternDto.RecurrencePatternType)scheduledScan.RecurrenceType,
                    MinutelyRecurrence = BuildMinutely(scheduledScan),
                    HourlyRecurrence = BuildHourly(scheduledScan),
                    DailyRecurrence = BuildDaily(scheduledScan),
                    WeeklyRecurrence = BuildWeekly(scheduledScan),
                    MonthlyRecurrence = BuildMonthly(scheduledScan),
                    StartDate = scheduledScan.StartDate,
                    TimeToStart = scheduledScan.TimeToStart,
                    AvoidConcurrentScheduleRuns = scheduledScan.AvoidConcurrentScheduleRuns,
                };
            }

            throw new ArgumentException("Invalid recurrence pattern");
        }

        /// <summary>
        /// Null is returned when the type isn't minutely or the interval is missing. A minutely
        /// scan without an interval therefore yields a pattern whose type is set but which has no
        /// minutely detail.
        /// </summary>
        private static MinutelyRecurrenceDto BuildMinutely(ScheduledScan scheduledScan)
        {
            if (scheduledScan.RecurrenceType == RecurrencePatternType.Minutely)
            {
                if (scheduledScan.EveryNumberOfMinutes.HasValue)
                {
                    return new MinutelyRecurrenceDto
                    {
                        EveryNumberOfMinutes = scheduledScan.EveryNumberOfMinutes.Value
                    };
                }
            }

            return null;
        }

        private static HourlyRecurrenceDto BuildHourly(ScheduledScan scheduledScan)
        {
            if (scheduledScan.RecurrenceType == RecurrencePatternType.Hourly)
            {
                if (scheduledScan.EveryNumberOfHours.HasValue)
                {
                    return new HourlyRecurrenceDto
                    {
                        EveryNumberOfHours = scheduledScan.EveryNumberOfHours.Value
                    };
                }
            }

            return null;
        }

        private static DailyRecurrenceDto BuildDaily(ScheduledScan scheduledScan)
        {
            if (scheduledScan.RecurrenceType == RecurrencePatternType.Daily)
            {
                if (scheduledScan.EveryNumberOfDays.HasValue)
                {
                    return new DailyRecurrenceDto
                    {
                        EveryNumberOfDays = scheduledScan.EveryNumberOfDays.Value
                    };
                }
            }

            return null;
        }

        private static WeeklyRecurrenceDto BuildWeekly(ScheduledScan scheduledScan)
        {
            if (scheduledScan.RecurrenceType == RecurrencePatternType.Weekly)
            {
                // Both the week interval and the day list are required. A weekly scan with an
                // interval but no days gets no weekly detail.
                if (scheduledScan.EveryNumberOfWeeks.HasValue && scheduledScan.DaysOfWeek != null)
                {
                    return new WeeklyRecurrenceDto
                    {
                        DaysOfWeek = scheduledScan.DaysOfWeek,
                        EveryNumberOfWeeks = scheduledScan.EveryNumberOfWeeks.Value
                    };
                }
            }

            return null;
        }

        private static MonthlyRecurrenceDto BuildMonthly(ScheduledScan scheduledScan)
        {
            if (scheduledScan.RecurrenceType == RecurrencePatternType.Monthly)
            {
                if (scheduledScan.EveryNumberOfMonths.HasValue)
                {
                    // The month interval and the day of month must both be present, or the monthly
                    // detail stays null.
                    if (scheduledScan.DayOfMonth.HasValue)
                    {
                        return new MonthlyRecurrenceDto
                        {
                            DayOfMonth = scheduledScan.DayOfMonth.Value,
                            EveryNumberOfMonths = scheduledScan.EveryNumberOfMonths.Value
                        };
                    }
                }
            }

            return null;
        }
    }
}
