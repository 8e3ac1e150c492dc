/*
 * Syslog-over-TCP settings for an external logger: server address, port, facility and output
 * format. The alias at the top pins Facility to the models-namespace SyslogFacility, and Port is a
 * plain int that this class does not range-check.
 */
using SyslogFacility = jalridex.mdcs.models.SyslogFacility;
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.job.dispatcher
{
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
    public sealed class SyslogTcpConnectionSettingsRpcMessage:ExternalLoggerConnectionSettingsRpcMessage
    {
        public string ServerAddress { get; set; }

        public int Port { get; set; }

        public SyslogFacility Facility { get; set; }

        public SyslogOutputFormat Format { get; set; }
        public SyslogTcpConnectionSettingsRpcMessage()
        {
        }
    }
}
