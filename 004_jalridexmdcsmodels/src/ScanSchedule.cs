/*
 * Describes a recurring scan: its id, name and owner, creation time, next and last run times, and
 * a recurrence pattern. RecurrencePattern names its kind in Type and carries one optional
 * sub-object per kind. Nothing here ties Type to which sub-object is filled in.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace jalridex.mdcs.models
{
    public sealed class ScanSchedule
    {
        /// <summary>
        /// Id and OwnerId are strings in code but ObjectIds in the database, so any value they hold
        /// must be a valid ObjectId string.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        public string Name { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string OwnerId { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime NextScanTime { get; set; }

        /// <summary>
        /// Nullable, unlike NextScanTime, so a schedule can exist with no previous run recorded.
        /// </summary>
        public DateTime? LastScanTime { get; set; }

        public RecurrencePattern RecurrencePattern { get; set; }
    }

    public sealed class RecurrencePattern
    {
        public RecurrencePatternType Type { get; set; }

        public HourlyRecurrence HourlyRecurrence { get; set; }

        public DailyRecurrence DailyRecurrence { get; set; }

        public WeeklyRecurrence WeeklyRecurrence { get; set; }

        public MonthlyRecurrence MonthlyRecurrence { get; set; }

        /// <summary>
        /// Hourly is the first member and therefore the default, so a pattern whose Type is never
        /// set reads as hourly.
        /// </summary>
        public enum RecurrencePatternType
        {
            Hourly,
            Daily,
            Weekly,
            Monthly
        }
    }

    public sealed class HourlyRecurrence
    {
        public int EveryNumberOfHours { get; set; }
    }

    public sealed class DailyRecurrence
    {
        public int EveryNumberOfDays { get; set; }
    }

    public sealed class WeeklyRecurrence
    {
        /// <summary>
        /// Uses System.DayOfWeek, where Sunday is 0 and Saturday is 6.
        /// </summary>
        public DayOfWeek DayOfWeek { get; set; }
    }

    public sealed class MonthlyRecurrence
    {
        public int EveryNumberOfMonths { get; set; }
        public int DayOfMonth { get; set; }
    }
}
