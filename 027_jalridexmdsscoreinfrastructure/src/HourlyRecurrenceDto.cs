/*
 * Holds the interval in hours for an hourly recurrence pattern.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class HourlyRecurrenceDto
{
    public int EveryNumberOfHours { get; set; }
}
