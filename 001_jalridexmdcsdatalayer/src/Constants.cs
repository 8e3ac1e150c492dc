/*
 * Defines a case-insensitive filter option constant and a helper that lists each calendar day
 * between two dates.
 */
using Polly.Retry;
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.data.layer
{
    public static class DatabaseFilterOptions
    {
        public const string CaseInsensitive = "i";
    }

    internal static class Extensions
    {
        public static IEnumerable<DateTime> Range(this DateTime start, DateTime end)
        {
            List<DateTime> o = new List<DateTime>();
            // Times are dropped first, so day 3 at 18:00 to day 5 at 01:00 gives days 3, 4 and 5;
            // an end before start gives none.
            start = start.Date;
            end = end.Date;
            for (; start <= end; start = start.AddDays(1d))
            {
                o.Add(start);
            }
            return o;
        }
    }
}
