/*
 * Builds a one-line syslog message for connection tests and turns it into UTF-8 bytes. The message
 * opens with a priority that combines facility and severity, followed by the remaining fields
 * joined by spaces.
 */
namespace jalridex.mdcs.logging.service
{
    using System;
    using System.Text;
    using mdss.core.infrastructure;

    internal sealed class SyslogTestMessage
    {
        internal string Message { get; init; }
        internal DateTime DateStamp { get; init; }
        internal SyslogLevel Level { get; init; } = SyslogLevel.Informational;
        internal SyslogFacility Facility { get; init; } = SyslogFacility.User;
        internal string HostName { get; init; }
        internal string PidOfCurrentProcess { get; init; }

        /// <summary>
        /// The numbers follow the syslog severity codes, from 0 as the most severe to 7 as the
        /// least severe.
        /// </summary>
        internal enum SyslogLevel
        {
            Emergency = 0,
            Alert = 1,
            Critical = 2,
            Error = 3,
            Warning = 4,
            Notice = 5,
            Informational = 6,
            Debug = 7,
        }

        /// <summary>
        /// The output has the shape &lt;PRI&gt;timestamp host product pid - message, for example
        /// "&lt;14&gt;... Test ... 0 - text". A null HostName or PidOfCurrentProcess becomes empty
        /// text between the spaces.
        /// </summary>
        internal byte[] SerializeMessage()
        {
            return Encoding.UTF8.GetBytes($"<{CalculatePriorityValue(Facility, Level)}>" +
                                          $"{GetFormattedTimestamp(DateStamp)} " +
                                          $"{HostName} " +
                                          $"{EnvironmentVariable.ProductName} " +
                                          $"{PidOfCurrentProcess} - {Message}");
        }

        private static string GetFormattedTimestamp( DateTime dateTime )
        {
            return  dateTime.ToString("O");
        }

        /// <summary>
        /// The priority is the facility times 8 plus the severity. For example, a facility valued 1
        /// with Informational (6) gives 1 * 8 + 6 = 14.
        /// </summary>
        private static int CalculatePriorityValue( SyslogFacility facility, SyslogLevel severity )
        {
            const int FacilityOffset = 8;
            var facilityValue = ((int) facility) * FacilityOffset;
            var severityValue = (int) severity;
            var priorityValue = facilityValue + severityValue;

            return priorityValue;
        }
    }
}
