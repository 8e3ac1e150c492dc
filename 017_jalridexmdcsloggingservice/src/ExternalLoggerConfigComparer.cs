/*
 * Decides whether two external logger configurations point at the same destination. The comparer
 * is fixed to one logger type when it is built. Equals and GetHashCode both read each logger's
 * JSON connection settings as that type's settings class, then pass the result to a comparer for
 * that class. The result depends only on connection settings, so Id, IsEnabled and TenantId play
 * no part. Server addresses, Kafka topics and Kafka configuration strings are compared ignoring
 * letter case. Port, facility and format must match exactly.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Both loggers are read as settings of the constructor's type, whatever their own LoggerType
/// holds.
/// </summary>
internal sealed class ExternalLoggerConfigComparer(ExternalLoggerType type) : IEqualityComparer<ExternalLogger>
{
    public bool Equals(ExternalLogger? x, ExternalLogger? y)
    {
        if (x == null && y == null) return true;
        if (x == null || y == null) return false;

        // TcpSyslogWithTls and TcpSyslog share the TCP settings shape. Any other logger type
        // compares as not equal and hashes to 0.
        return type switch
        {
            ExternalLoggerType.UdpSyslog => AreUdpSyslogConnectionSettingsEqual(JsonParser<SyslogUdpConnectionSettings>.Deserialize(x.ConnectionSettings.RootElement), JsonParser<SyslogUdpConnectionSettings>.Deserialize(y.ConnectionSettings.RootElement)),
            ExternalLoggerType.TcpSyslogWithTls or ExternalLoggerType.TcpSyslog => AreTcpSyslogConnectionSettingsEqual(JsonParser<SyslogTcpConnectionSettings>.Deserialize(x.ConnectionSettings.RootElement), JsonParser<SyslogTcpConnectionSettings>.Deserialize(y.ConnectionSettings.RootElement)),
            ExternalLoggerType.Kafka => AreKafkaConnectionSettingsEqual(JsonParser<KafkaConnectionSettings>.Deserialize(x.ConnectionSettings.RootElement), JsonParser<KafkaConnectionSettings>.Deserialize(y.ConnectionSettings.RootElement)),
            _ => false
        };
    }

    /// <summary>
    /// Each helper builds a new comparer and uses it for a single comparison.
    /// </summary>
    private static bool AreUdpSyslogConnectionSettingsEqual(SyslogUdpConnectionSettings? x, SyslogUdpConnectionSettings? y)
    {
        return new SyslogUdpConnectionSettingsComparer().Equals(x, y);
    }

    private static bool AreTcpSyslogConnectionSettingsEqual(SyslogTcpConnectionSettings? x, SyslogTcpConnectionSettings? y)
    {
        return new SyslogTcpConnectionSettingsComparer().Equals(x, y);
    }

    private static bool AreKafkaConnectionSettingsEqual(KafkaConnectionSettings? x, KafkaConnectionSettings? y)
    {
        return new KafkaConnectionSettingsComparer().Equals(x, y);
    }

    /// <summary>
    /// The hash uses the settings content, read as the same settings type that Equals uses, so two
    /// loggers that Equals calls equal hash the same.
    /// </summary>
    public int GetHashCode(ExternalLogger obj)
    {
        return type switch
        {
            ExternalLoggerType.UdpSyslog => JsonParser<SyslogUdpConnectionSettings>.Deserialize(obj.ConnectionSettings.RootElement) is { } udp ? new SyslogUdpConnectionSettingsComparer().GetHashCode(udp) : 0,
            ExternalLoggerType.TcpSyslogWithTls or ExternalLoggerType.TcpSyslog => JsonParser<SyslogTcpConnectionSettings>.Deserialize(obj.ConnectionSettings.RootElement) is { } tcp ? new SyslogTcpConnectionSettingsComparer().GetHashCode(tcp) : 0,
            ExternalLoggerType.Kafka => JsonParser<KafkaConnectionSettings>.Deserialize(obj.ConnectionSettings.RootElement) is { } kafka ? new KafkaConnectionSettingsComparer().GetHashCode(kafka) : 0,
            _ => 0
        };
    }
}

/// <summary>
/// Two UDP syslog destinations are equal when their address matches ignoring case and their port,
/// facility and format all match. For example, "LOGHOST" with port 514 equals "loghost" with port
/// 514.
/// </summary>
internal sealed class SyslogUdpConnectionSettingsComparer : IEqualityComparer<SyslogUdpConnectionSettings>
{
    public bool Equals(SyslogUdpConnectionSettings? x, SyslogUdpConnectionSettings? y)
    {
        if (x == null && y == null) return true;
        if (x == null || y == null) return false;

        return
            string.Equals(x.ServerAddress, y.ServerAddress, StringComparison.OrdinalIgnoreCase) &&
            x.Port == y.Port &&
            x.Facility == y.Facility && 
            x.Format == y.Format;
    }

    public int GetHashCode(SyslogUdpConnectionSettings obj)
    {
        // The address is upper-cased before hashing. Addresses that Equals treats as equal because
        // they differ only in letter case then give the same hash.
        return HashCode.Combine(obj.ServerAddress?.ToUpperInvariant(), obj.Port, obj.Facility, obj.Format);
    }
}

/// <summary>
/// Uses the same rules as the UDP comparer, applied to the TCP settings shape.
/// </summary>
internal sealed class SyslogTcpConnectionSettingsComparer : IEqualityComparer<SyslogTcpConnectionSettings>
{
    public bool Equals(SyslogTcpConnectionSettings? x, SyslogTcpConnectionSettings? y)
    {
        if (x == null && y == null) return true;
        if (x == null || y == null) return false;

        return
            string.Equals(x.ServerAddress, y.ServerAddress, StringComparison.OrdinalIgnoreCase) &&
            x.Port == y.Port &&
            x.Facility == y.Facility &&
            x.Format == y.Format;
    }

    public int GetHashCode(SyslogTcpConnectionSettings obj)
    {
        return HashCode.Combine(obj.ServerAddress.ToUpperInvariant(), obj.Port, obj.Facility, obj.Format);
    }
}

/// <summary>
/// Kafka settings are equal when the broker list, the topic and the configuration string each match
/// ignoring letter case.
/// </summary>
internal sealed class KafkaConnectionSettingsComparer : IEqualityComparer<KafkaConnectionSettings>
{
    public bool Equals(KafkaConnectionSettings? x, KafkaConnectionSettings? y)
    {
        if (x == null && y == null) return true;
        if (x == null || y == null) return false;

        return
            string.Equals(x.ServerAddressWithPortList, y.ServerAddressWithPortList, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(x.Topic, y.Topic, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(x.Configuration, y.Configuration, StringComparison.OrdinalIgnoreCase);
    }

    public int GetHashCode(KafkaConnectionSettings obj)
    {
        // A null string hashes the same as in any other null case, and Equals also treats two
        // nulls as equal.
        return HashCode.Combine(obj.ServerAddressWithPortList?.ToUpperInvariant(), obj.Topic?.ToUpperInvariant(), obj.Configuration?.ToUpperInvariant());
    }
}
