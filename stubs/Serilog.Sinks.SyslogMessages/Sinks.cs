// Stands in for the UDP and TCP sinks of Serilog.Sinks.SyslogMessages (not served by the package registry):
// each formatted message goes out as one UDP datagram, or over one kept-open TCP (optionally TLS)
// connection with the configured framing (RFC 6587 octet counting or a trailer).
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using PeriodicBatchingSinkOptions = Serilog.Sinks.PeriodicBatching.PeriodicBatchingSinkOptions;
using Serilog.Sinks.Syslog;

namespace Serilog
{
    public static class SyslogLoggerConfigurationExtensions
    {
        public static LoggerConfiguration UdpSyslog(this LoggerSinkConfiguration loggerSinkConfig, string host, int port = 514,
            string? appName = null, SyslogFormat format = SyslogFormat.RFC3164, Facility facility = Facility.Local0,
            PeriodicBatchingSinkOptions? batchConfig = null, LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose)
        {
            ISyslogFormatter formatter = format == SyslogFormat.RFC3164 ? new Rfc3164Formatter(facility, appName) : new Rfc5424Formatter(facility, appName);
            return loggerSinkConfig.Sink(new SyslogUdpSink(host, port, formatter), Batching(batchConfig), restrictedToMinimumLevel);
        }

        public static LoggerConfiguration TcpSyslog(this LoggerSinkConfiguration loggerSinkConfig, SyslogTcpConfig config,
            PeriodicBatchingSinkOptions? batchConfig = null, LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose) =>
            loggerSinkConfig.Sink(new SyslogTcpSink(config), Batching(batchConfig), restrictedToMinimumLevel);

        private static BatchingOptions Batching(PeriodicBatchingSinkOptions? options)
        {
            options ??= new PeriodicBatchingSinkOptions();
            return new BatchingOptions
            {
                BatchSizeLimit = options.BatchSizeLimit,
                BufferingTimeLimit = options.Period,
                EagerlyEmitFirstEvent = options.EagerlyEmitFirstEvent,
                QueueLimit = options.QueueLimit
            };
        }
    }
}

namespace Serilog.Sinks.Syslog
{
    public enum FramingType
    {
        OCTET_COUNTING,
        LF,
        CRLF,
        NUL
    }

    public sealed class MessageFramer(FramingType framing = FramingType.OCTET_COUNTING)
    {
        public byte[] Frame(string message)
        {
            var body = Encoding.UTF8.GetBytes(message);
            byte[] prefix = framing == FramingType.OCTET_COUNTING ? Encoding.ASCII.GetBytes(body.Length + " ") : [];
            byte[] trailer = framing switch { FramingType.LF => [10], FramingType.CRLF => [13, 10], FramingType.NUL => [0], _ => [] };
            return [.. prefix, .. body, .. trailer];
        }
    }

    public sealed class SyslogTcpConfig
    {
        public string Host { get; set; } = "localhost";
        public int Port { get; set; } = 1468;
        public ISyslogFormatter Formatter { get; set; } = new Rfc5424Formatter();
        public MessageFramer Framer { get; set; } = new();
        public bool UseTls { get; set; }
        public SslProtocols SecureProtocols { get; set; } = SslProtocols.None;
        public RemoteCertificateValidationCallback? CertValidationCallback { get; set; }
    }

    internal sealed class SyslogUdpSink(string host, int port, ISyslogFormatter formatter) : IBatchedLogEventSink, IDisposable
    {
        private readonly UdpClient _client = new();

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            foreach (var logEvent in batch)
            {
                var datagram = Encoding.UTF8.GetBytes(formatter.FormatMessage(logEvent));
                await _client.SendAsync(datagram, host, port);
            }
        }

        public Task OnEmptyBatchAsync() => Task.CompletedTask;

        public void Dispose() => _client.Dispose();
    }

    internal sealed class SyslogTcpSink(SyslogTcpConfig config) : IBatchedLogEventSink, IDisposable
    {
        private TcpClient? _client;
        private Stream? _stream;

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            try
            {
                var stream = _stream ?? await ConnectAsync();
                foreach (var logEvent in batch)
                    await stream.WriteAsync(config.Framer.Frame(config.Formatter.FormatMessage(logEvent)));
                await stream.FlushAsync();
            }
            catch
            {
                // A broken connection is opened again for the retried batch.
                Disconnect();
                throw;
            }
        }

        public Task OnEmptyBatchAsync() => Task.CompletedTask;

        private async Task<Stream> ConnectAsync()
        {
            _client = new TcpClient();
            await _client.ConnectAsync(config.Host, config.Port);
            Stream stream = _client.GetStream();
            if (config.UseTls)
            {
                var ssl = new SslStream(stream, false, config.CertValidationCallback);
                await ssl.AuthenticateAsClientAsync(config.Host, null, config.SecureProtocols, false);
                stream = ssl;
            }

            return _stream = stream;
        }

        private void Disconnect()
        {
            _stream?.Dispose();
            _client?.Dispose();
            _stream = null;
            _client = null;
        }

        public void Dispose() => Disconnect();
    }
}
