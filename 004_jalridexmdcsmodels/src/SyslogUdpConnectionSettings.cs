/*
 * Syslog over UDP settings, restored through the known type registered on
 * ExternalLoggerConnectionSettings.
 */
namespace jalridex.mdcs.models
{
    public sealed class SyslogUdpConnectionSettings : ExternalLoggerConnectionSettings
    {
        public string ServerAddress { get; set; }
        public int Port { get; set; }
        public SyslogFacility Facility { get; set; }
        public SyslogOutputFormat Format { get; set; }
    }
}
