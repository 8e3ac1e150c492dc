/*
 * Holds the interval in days for a daily recurrence pattern.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class DailyRecurrenceDto
{
    public int EveryNumberOfDays { get; set; }
}
