/*
 * Checks a syslog TCP endpoint by sending one test message through a TcpSender bound to the
 * constructor's server and port. The JSON settings supply only the facility and the details used
 * in the error log. Dispose releases that sender.
 */
namespace jalridex.mdcs.logging.service
{
    using common;
    using System;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using Serilog;

    public sealed class TcpSyslogConnectionTester : IExternalLoggerConnectionTester, IDisposable
    {
        private readonly TcpSender _tcpSender;

        public TcpSyslogConnectionTester( string server,  int port)
        {
            _tcpSender = new TcpSender( server, port);
        }

        public async Task<bool> TestConnection(JsonDocument externalLoggerConnectionSettings, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // This parse runs outside the try, so an exception from parsing reaches the caller
            // rather than producing false.
            var tcpSyslogConnectionSettings = JsonParser<SyslogTcpConnectionSettings>.Deserialize(externalLoggerConnectionSettings.RootElement, null);
            try
            {
                var syslogMsgBytes =
                    SyslogTestMessageBuilder
                        .GetSyslogTestMessage(tcpSyslogConnectionSettings.Facility).SerializeMessage();
                await _tcpSender.SendAsyncWithCancellation(syslogMsgBytes, syslogMsgBytes.Length, cancellationToken);
                return true;
            }
            catch (Exception e)
            {
                var templateLog = tcpSyslogConnectionSettings.GetLogInfo();
                var message = "Unable to test connection to syslog tcp server " + templateLog.Template;

                Log.Error(e, message, templateLog.DataObjects);
                return false;
            }
        }
        
        public void Dispose()
        {
            _tcpSender.Dispose();
        }
    }
}
