/*
 * Filter for scan schedules, built from raw strings. An empty name or user stays null, and Type is
 * set only when the text parses as a RecurrencePatternTypeDto.
 */
namespace jalridex.mdcs.api.gateway
{
    using System;

    public sealed class ScanScheduleFilter
    {
        #region Properties
        internal string Name { get; }

        internal string User { get; }

        internal RecurrencePatternTypeDto Type { get; }
        #endregion

        internal ScanScheduleFilter(string name, string user, string type)
        {
            if (!string.IsNullOrEmpty(name))
            {
                Name = name;
            }

            if (!string.IsNullOrEmpty(user))
            {
                User = user;
            }

            // This TryParse overload is case-sensitive and also accepts numeric text. If parsing
            // fails, Type keeps the enum's zero value.
            if (!string.IsNullOrEmpty(type) && Enum.TryParse(type, out RecurrencePatternTypeDto recurrencePatternTypeDto))
            {
                Type = recurrencePatternTypeDto;
            }
        }
    }
}
