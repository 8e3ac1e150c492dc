/*
 * Describes when a schedule recurs: its kind, one nullable detail object per kind, optional start
 * values and an overlap switch.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class RecurrencePatternDto
{
    /// <summary>
    /// Underlying values follow declaration order, so Minutely is 4, and reordering the members
    /// changes any stored numbers.
    /// </summary>
    public enum RecurrencePatternType
    {
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Minutely
    }

    public RecurrencePatternType Type { get; init; }
    public MinutelyRecurrenceDto? MinutelyRecurrence { get; set; }
    public HourlyRecurrenceDto? HourlyRecurrence { get; set; }
    public DailyRecurrenceDto? DailyRecurrence { get; set; }
    public WeeklyRecurrenceDto? WeeklyRecurrence { get; set; }
    public MonthlyRecurrenceDto? MonthlyRecurrence { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? TimeToStart { get; set; }
    public bool AvoidConcurrentScheduleRuns { get; set; } = true;
}
