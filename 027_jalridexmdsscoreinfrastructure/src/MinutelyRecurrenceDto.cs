/*
 * Holds the interval in minutes for a minutely recurrence pattern.
 */
namespace jalridex.mdss.core.infrastructure;

[Serializable]
public sealed class MinutelyRecurrenceDto
{
    public int EveryNumberOfMinutes { get; set; }
}
