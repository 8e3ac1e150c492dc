/*
 * Checks a syslog UDP endpoint by sending one test datagram through a UdpSender created from the
 * constructor's server and port. The JSON settings provide the facility and the values for the
 * failure log. Dispose releases the sender.
 */
namespace jalridex.mdcs.logging.service
{
    using common;
    using System;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using Serilog;

    public sealed class UdpSyslogConnectionTester : IExternalLoggerConnectionTester, IDisposable
    {
        private readonly UdpSender _udpSender;

        public UdpSyslogConnectionTester( string server,  int port)
        {
            _udpSender = new UdpSender( server, port);
        }

        public async Task<bool> TestConnection(JsonDocument externalLoggerConnectionSettings, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Settings are read before the try, so a parsing exception goes to the caller, while
            // cancellation before this point throws OperationCanceledException.
            var udpSyslogConnectionSettings = JsonParser<SyslogUdpConnectionSettings>.Deserialize(externalLoggerConnectionSettings.RootElement, null);
            try
            {
                var syslogMsgBytes =
                    SyslogTestMessageBuilder
                        .GetSyslogTestMessage(udpSyslogConnectionSettings.Facility).SerializeMessage();
                // UDP gives no delivery acknowledgement, so reaching the return means the datagram
                // was sent, not that the server received it.
                await _udpSender.SendAsyncWithCancellation(syslogMsgBytes, syslogMsgBytes.Length, cancellationToken);
                return true;
            }
            catch (Exception e)
            {
                var templateLog = udpSyslogConnectionSettings.GetLogInfo();
                var message = "Unable to test connection to syslog server " + templateLog.Template;

                Log.Error(e, message, templateLog.DataObjects);
                return false;
            }
        }

        public void Dispose()
        {
            _udpSender.Dispose();
        }
    }
}
