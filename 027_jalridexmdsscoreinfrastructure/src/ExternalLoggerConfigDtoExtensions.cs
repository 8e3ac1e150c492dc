/*
 * Decides whether an updated external logger config differs from the current one, separately for
 * the enabled flag and for connection settings. Connection settings are compared only when both
 * sides have them, and a null on either side counts as unchanged. Settings of the same subclass
 * are compared field by field, while settings of different subclasses count as changed.
 */
namespace jalridex.mdss.core.infrastructure;

public static class ExternalLoggerConfigDtoExtensions
{
    public static bool HasEnabledStatusChanged(this ExternalLoggerConfigDto current, ExternalLoggerConfigDto updated)
    {
        return current.IsEnabled != updated.IsEnabled;
    }

    /// <summary>
    /// For example, current UDP settings on port 514 against updated TCP settings on port 514 reach
    /// the default arm and return true. Null current settings return false before any comparison.
    /// </summary>
    public static bool HasConnectionSettingsChanged(this ExternalLoggerConfigDto current, ExternalLoggerConfigDto updated)
    {
        return current.ConnectionSettings != null &&
               updated.ConnectionSettings != null &&
               ConnectionSettingsChanged(current.ConnectionSettings, updated.ConnectionSettings);
    }

    private static bool ConnectionSettingsChanged(ExternalLoggerConnectionSettingsDto current, ExternalLoggerConnectionSettingsDto updated)
    {
        // A change of transport type is reported as a change by the default arm.
        return current switch
        {
            SyslogUdpConnectionSettingsDto currentSyslogUdp when updated is SyslogUdpConnectionSettingsDto updatedSyslogUdp =>
                HasSyslogConnectionSettingsChanged(currentSyslogUdp, updatedSyslogUdp),

            SyslogTcpConnectionSettingsDto currentSyslogTcp when updated is SyslogTcpConnectionSettingsDto updatedSyslogTcp =>
                HasSyslogConnectionSettingsChanged(currentSyslogTcp, updatedSyslogTcp),

            KafkaConnectionSettingsDto currentKafka when updated is KafkaConnectionSettingsDto updatedKafka =>
                HasKafkaConnectionSettingsChanged(currentKafka, updatedKafka),

            _ => current.GetType() != updated.GetType()
        };
    }

    /// <summary>
    /// Address and format fields use ordinary string and enum equality, so a difference in address
    /// case or surrounding spaces counts as a change. The check stops at the first difference.
    /// </summary>
    private static bool HasSyslogConnectionSettingsChanged(SyslogUdpConnectionSettingsDto currentSyslogUdp,
        SyslogUdpConnectionSettingsDto updatedSyslogUdp)
    {
        return currentSyslogUdp.ServerAddress != updatedSyslogUdp.ServerAddress
               || currentSyslogUdp.Port != updatedSyslogUdp.Port
               || currentSyslogUdp.Facility != updatedSyslogUdp.Facility
               || currentSyslogUdp.Format != updatedSyslogUdp.Format;
    }

    private static bool HasSyslogConnectionSettingsChanged(SyslogTcpConnectionSettingsDto currentSyslogTcp,
        SyslogTcpConnectionSettingsDto updatedSyslogTcp)
    {
        return currentSyslogTcp.ServerAddress != updatedSyslogTcp.ServerAddress
               || currentSyslogTcp.Port != updatedSyslogTcp.Port
               || currentSyslogTcp.Facility != updatedSyslogTcp.Facility
               || currentSyslogTcp.Format != updatedSyslogTcp.Format;
    }

    /// <summary>
    /// Broker list, topic and configuration are compared as exact strings, so the same brokers
    /// listed in a different order are reported as a change.
    /// </summary>
    private static bool HasKafkaConnectionSettingsChanged(KafkaConnectionSettingsDto currentKafka,
        KafkaConnectionSettingsDto updatedKafka)
    {
        return currentKafka.ServerAddressWithPortList != updatedKafka.ServerAddressWithPortList
               || currentKafka.Topic != updatedKafka.Topic
               || currentKafka.Configuration != updatedKafka.Configuration;
    }
}
