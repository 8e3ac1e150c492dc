/*
 * Shared request fields for scan schedules: a name plus a recurrence pattern. The pattern's Type
 * is a free string, and the pattern carries one optional sub-object per kind. Range attributes
 * bound the numeric fields when model validation runs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway;

[DataContract]
public abstract class ScanScheduleParameters
{
    [DataMember]
    public string? Name { get; set; }

    [DataMember]
    public RecurrencePatternParameters? RecurrencePattern { get; set; }
}

[DataContract]
public sealed class RecurrencePatternParameters
{
    /// <summary>
    /// Type is a plain string, so its value is not restricted at this level.
    /// </summary>
    [DataMember]
    public string? Type { get; set; }

    [DataMember]
    public HourlyRecurrenceParameters? HourlyRecurrence { get; set; }

    [DataMember]
    public DailyRecurrenceParameters? DailyRecurrence { get; set; }

    [DataMember]
    public WeeklyRecurrenceParameters? WeeklyRecurrence { get; set; }

    [DataMember]
    public MonthlyRecurrenceParameters? MonthlyRecurrence { get; set; }
}

[DataContract]
public sealed class HourlyRecurrenceParameters
{
    /// <summary>
    /// The placeholders {1} and {2} are filled with the minimum and maximum, so 0 hours reports
    /// "Value must be between 1 and 24."; an int left out of a present object is 0 and fails the
    /// same way.
    /// </summary>
    [DataMember]
    [Range(1, 24, ErrorMessage = "Value must be between {1} and {2}.")]
    public int EveryNumberOfHours { get; set; }
}

[DataContract]
public sealed class DailyRecurrenceParameters
{
    [DataMember]
    [Range(1, 365, ErrorMessage = "Value must be between {1} and {2}.")]
    public int EveryNumberOfDays { get; set; }
}

[DataContract]
public sealed class WeeklyRecurrenceParameters
{
    [DataMember]
    public DayOfWeek DayOfWeek { get; set; }
}

[DataContract]
public sealed class MonthlyRecurrenceParameters
{
    [DataMember]
    [Range(1, 12, ErrorMessage = "Value must be between {1} and {2}.")]
    public int EveryNumberOfMonths { get; set; }

    /// <summary>
    /// Unlike the other numbers, DayOfMonth has no Range attribute.
    /// </summary>
    [DataMember]
    public int DayOfMonth { get; set; }
}
