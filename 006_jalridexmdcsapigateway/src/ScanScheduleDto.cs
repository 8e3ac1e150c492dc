/*
 * Converts a stored recurrence pattern into a response shape that has one slot per recurrence
 * kind, and the constructor fills at most one of those slots. The four small DTOs only carry the
 * numbers for their kind.
 */
using System;
using MongoDB.Bson;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RecurrencePatternDto
    {
        /// <summary>
        /// The argument is optional: passing nothing or null leaves all four slots null.
        /// </summary>
        public RecurrencePatternDto(jalridex.mdcs.models.RecurrencePattern? recurrencePattern = null)
        {
            if (recurrencePattern == null)
            {
                return;
            }

            // Type picks which single slot is set. For example, Monthly with DayOfMonth 15 and
            // EveryNumberOfMonths 2 gives a MonthlyRecurrenceDto of 15 and 2 and leaves the
            // hourly, daily and weekly slots null.
            switch (recurrencePattern.Type)
            {
                // In every case the ! operator only silences nullable warnings, so a Type whose
                // matching sub-object is null throws NullReferenceException here.
                case models.RecurrencePattern.RecurrencePatternType.Hourly:
                    HourlyRecurrenceDto = new HourlyRecurrenceDto()
                    {
                        EveryNumberOfHours = recurrencePattern.HourlyRecurrence!.EveryNumberOfHours,
                    };
                    break;
                case models.RecurrencePattern.RecurrencePatternType.Daily:
                    DailyRecurrenceDto = new DailyRecurrenceDto()
                    {
                        EveryNumberOfDays = recurrencePattern.DailyRecurrence!.EveryNumberOfDays,
                    };
                    break;
                case models.RecurrencePattern.RecurrencePatternType.Weekly:
                    WeeklyRecurrenceDto = new WeeklyRecurrenceDto()
                    {
                        DayOfWeek = recurrencePattern.WeeklyRecurrence!.DayOfWeek,
                    };
                    break;
                case models.RecurrencePattern.RecurrencePatternType.Monthly:
                    MonthlyRecurrenceDto = new MonthlyRecurrenceDto()
                    {
                        DayOfMonth = recurrencePattern.MonthlyRecurrence!.DayOfMonth,
                        EveryNumberOfMonths = recurrencePattern.MonthlyRecurrence.EveryNumberOfMonths
                    };
                    break;
                default:
                    // Any Type outside the four handled kinds fails the conversion instead of
                    // returning an empty DTO.
                    throw new ArgumentOutOfRangeException();
            }
        }

        [DataMember]
        public HourlyRecurrenceDto? HourlyRecurrenceDto { get; set; }

        [DataMember]
        public DailyRecurrenceDto? DailyRecurrenceDto { get; set; }

        [DataMember]
        public WeeklyRecurrenceDto? WeeklyRecurrenceDto { get; set; }
        
        [DataMember]
        public MonthlyRecurrenceDto? MonthlyRecurrenceDto { get; set; }
    }

    [DataContract]
    public sealed class HourlyRecurrenceDto
    {
        [DataMember]
        public int EveryNumberOfHours { get; set; }
    }

    [DataContract]
    public sealed class DailyRecurrenceDto
    {
        [DataMember]
        public int EveryNumberOfDays { get; set; }
    }

    [DataContract]
    public sealed class WeeklyRecurrenceDto
    {
        [DataMember]
        public DayOfWeek DayOfWeek { get; set; }
    }

    [DataContract]
    public sealed class MonthlyRecurrenceDto
    {
        /// <summary>
        /// Both numbers are copied as stored, and this type adds no range checks.
        /// </summary>
        [DataMember]
        public int EveryNumberOfMonths { get; set; }

        [DataMember]
        public int DayOfMonth { get; set; }
    }
}
