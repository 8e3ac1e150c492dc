/*
 * Lists recurrence pattern types: All, Hourly, Daily, Weekly and Monthly.
 */
namespace jalridex.mdcs.api.gateway
{
    internal enum RecurrencePatternTypeDto
    {
        All,
        Hourly,
        Daily,
        Weekly,
        Monthly,
    }
}
