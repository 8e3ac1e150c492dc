using System;
using System.Linq;

namespace jalridex.mdss.core.infrastructure
{
    public enum SyslogServerLevel
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Normalizes syslog severity values from 0 (highest) through 10 (lowest) into three supported levels.
    /// </summary>
    public static class SyslogServerLevelExtensions
    {
        public static SyslogServerLevel ToSyslogLevel(this int severity)
        {
            // Out-of-range input is clamped, e.g. -3 becomes 0 (High) and 42 becomes 10 (Low).
            var clampedSeverity = Math.Clamp(severity, 0, 10);

            // 8–10 map to Low, 4–7 to Medium, 0–3 to High.
            return clampedSeverity switch
            {
                >= 8 => SyslogServerLevel.Low,
                >= 4 => SyslogServerLevel.Medium,
                _ => SyslogServerLevel.High
            };
        }
    }
}
