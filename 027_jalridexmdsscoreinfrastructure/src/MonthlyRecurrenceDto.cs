/*
 * Holds the month interval and the day of the month for a monthly recurrence.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class MonthlyRecurrenceDto
{
    public int EveryNumberOfMonths { get; set; }
    public int DayOfMonth { get; set; }
}
