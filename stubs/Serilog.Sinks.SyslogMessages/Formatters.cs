// Stands in for the formatters of Serilog.Sinks.SyslogMessages (not served by the package registry):
// RFC 3164 and RFC 5424 syslog messages built from log events.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Serilog.Events;

namespace Serilog.Sinks.Syslog;

public enum SyslogFormat
{
    RFC3164,
    RFC5424
}

/// <summary>Syslog facilities; each value is its protocol code.</summary>
public enum Facility
{
    Kernel, User, Mail, Daemon, Auth, Syslog, LPR, News, UUCP, Cron, Auth2, FTP, NTP, LogAudit, LogAlert, Cron2,
    Local0, Local1, Local2, Local3, Local4, Local5, Local6, Local7
}

public interface ISyslogFormatter
{
    string FormatMessage(LogEvent logEvent);
}

public abstract class SyslogFormatterBase(Facility facility, string? applicationName) : ISyslogFormatter
{
    protected static readonly string Host = Environment.MachineName;
    protected static readonly int ProcessId = Environment.ProcessId;
    protected string AppName { get; } = string.IsNullOrWhiteSpace(applicationName) ? Process.GetCurrentProcess().ProcessName : applicationName;

    public abstract string FormatMessage(LogEvent logEvent);

    /// <summary>Facility code times 8 plus the severity of the level.</summary>
    protected int Priority(LogEventLevel level) => (int)facility * 8 + level switch
    {
        LogEventLevel.Fatal => 0,
        LogEventLevel.Error => 3,
        LogEventLevel.Warning => 4,
        LogEventLevel.Information => 6,
        _ => 7
    };
}

/// <summary>&lt;PRI&gt;Mmm dd hh:mm:ss HOST APP[PID]: MESSAGE</summary>
public sealed class Rfc3164Formatter(Facility facility = Facility.Local0, string? applicationName = null)
    : SyslogFormatterBase(facility, applicationName)
{
    public override string FormatMessage(LogEvent logEvent)
    {
        var time = logEvent.Timestamp.ToLocalTime();
        var stamp = time.ToString("MMM ", CultureInfo.InvariantCulture) + time.Day.ToString(CultureInfo.InvariantCulture).PadLeft(2) +
                    time.ToString(" HH:mm:ss", CultureInfo.InvariantCulture);
        return $"<{Priority(logEvent.Level)}>{stamp} {Host} {AppName}[{ProcessId}]: {logEvent.RenderMessage(CultureInfo.InvariantCulture)}";
    }
}

/// <summary>&lt;PRI&gt;1 TIMESTAMP HOST APP PROCID MSGID [meta PROPERTIES] MESSAGE</summary>
public sealed class Rfc5424Formatter(Facility facility = Facility.Local0, string? applicationName = null)
    : SyslogFormatterBase(facility, applicationName)
{
    public override string FormatMessage(LogEvent logEvent)
    {
        var msgId = logEvent.Properties.TryGetValue("SourceContext", out var context) && context is ScalarValue { Value: string source }
            ? Field(source, 32)
            : "-";
        var data = new StringBuilder();
        foreach (var (name, value) in logEvent.Properties)
            data.Append(' ').Append(Field(name, 32)).Append("=\"").Append(Escape(value is ScalarValue { Value: string s } ? s : value.ToString())).Append('"');
        var structuredData = data.Length == 0 ? "-" : "[meta" + data + "]";
        return $"<{Priority(logEvent.Level)}>1 {logEvent.Timestamp.ToUniversalTime():yyyy-MM-ddTHH:mm:ss.ffffffZ} {Field(Host, 255)} {Field(AppName, 48)} {ProcessId} {msgId} {structuredData} {logEvent.RenderMessage(CultureInfo.InvariantCulture)}";
    }

    /// <summary>Header fields are printable ASCII without spaces (and, in names, without = ] ").</summary>
    private static string Field(string value, int maxLength)
    {
        var chars = value.Where(c => c > 32 && c < 127 && c != '=' && c != ']' && c != '"').Take(maxLength).ToArray();
        return chars.Length == 0 ? "-" : new string(chars);
    }

    private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("]", "\\]");
}
