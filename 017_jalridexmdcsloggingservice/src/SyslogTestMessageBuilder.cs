/*
 * Creates an Informational test message with the caller's facility, the placeholder host "Test"
 * and pid "0", and the current local time, so the round-trip timestamp carries the local offset.
 */
namespace jalridex.mdcs.logging.service
{
    using System;
    using mdss.core.infrastructure;

    internal static class SyslogTestMessageBuilder
    {
        internal static SyslogTestMessage GetSyslogTestMessage( SyslogFacility facility)
        {
            return new SyslogTestMessage
            {
                Message = "Testing connection from " + EnvironmentVariable.ProductName, 
                DateStamp = DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Local),
                Level = SyslogTestMessage.SyslogLevel.Informational,
                Facility = facility,
                HostName = "Test",
                PidOfCurrentProcess = "0"
            };
        }
    }
}
