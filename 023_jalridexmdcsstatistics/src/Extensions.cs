/*
 * Expands a date range into every calendar day from start to end inclusive, ignoring time of day,
 * and returns an empty list when end falls before start.
 */
namespace jalridex.mdcs.statistics;

internal static class Extensions
{
    public static IEnumerable<DateTime> Range(this DateTime start, DateTime end)
    {
        List<DateTime> days = [];
        start = start.Date;
        end = end.Date;
        for (var day = start; day <= end; day = day.AddDays(1))
        {
            days.Add(day);
        }
        return days;
    }
}
