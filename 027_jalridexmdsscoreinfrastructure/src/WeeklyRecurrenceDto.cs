/*
 * Holds the weekdays and the week interval for a weekly recurrence; both must be set at
 * construction.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class WeeklyRecurrenceDto
{
    public required IList<DayOfWeek> DaysOfWeek { get; init; }
    public required int EveryNumberOfWeeks { get; set; }
}
