/*
 * Translates external logger configurations between the stored form, the RPC message form and
 * library types. Going out, the stored JSON settings are read according to LoggerType and copied
 * into the matching settings message subtype. Coming in, the operation type decides whether
 * settings are read at all. For Add and Update, the message subtype must match LoggerType; the
 * settings are then turned into a JsonDocument for storage. Other helpers map syslog facility and
 * format values to Serilog syslog sink types, and Kafka security strings to Confluent.Kafka enums.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog.Sinks.Syslog;
using Confluent.Kafka;
using jalridex.mdss.eventbus;
using ExternalLoggerConfig = jalridex.mdcs.logging.service.ExternalLogger;

namespace jalridex.mdcs.logging.service;

internal static class ExternalLoggerConfigConverter
{
    /// <summary>
    /// The logger type is passed along so the settings conversion knows which JSON shape to read.
    /// </summary>
    public static ExternalLoggerConfigRpcMessage ConvertToRpcMessage(ExternalLoggerConfig externalLoggerConfig)
    {
        return new ExternalLoggerConfigRpcMessage
        {
            Id = externalLoggerConfig.Id,
            IsEnabled = externalLoggerConfig.IsEnabled,
            LoggerType = externalLoggerConfig.LoggerType,
            ConnectionSettings = ConvertToRpcMessage(externalLoggerConfig.LoggerType, externalLoggerConfig.ConnectionSettings)
        };
    }

    /// <summary>
    /// The logger type selects both the settings class to read and the message subtype to return.
    /// </summary>
    private static ExternalLoggerConnectionSettingsRpcMessage ConvertToRpcMessage(ExternalLoggerType externalLoggerType,
        JsonDocument? externalLoggerConnectionSettings)
    {
        switch (externalLoggerType)
        {
            case ExternalLoggerType.UdpSyslog:
            {
                SyslogUdpConnectionSettings? syslogUdpConnectionSettings = externalLoggerConnectionSettings is null ? null : JsonParser<SyslogUdpConnectionSettings>.Deserialize(externalLoggerConnectionSettings.RootElement);

                // When the settings are JSON null or absent (a delete or status update carries none),
                // an empty message of the matching kind is returned instead of throwing.
                if (syslogUdpConnectionSettings == null)
                    return new SyslogUdpConnectionSettingsRpcMessage();

                return new SyslogUdpConnectionSettingsRpcMessage
                {
                    ServerAddress = syslogUdpConnectionSettings.ServerAddress,
                    Port = syslogUdpConnectionSettings.Port,
                    Facility = syslogUdpConnectionSettings.Facility,
                    Format = syslogUdpConnectionSettings.Format
                };
            }
            case ExternalLoggerType.Kafka:
            {
                KafkaConnectionSettings? kafkaConnectionSettings = externalLoggerConnectionSettings is null ? null : JsonParser<KafkaConnectionSettings>.Deserialize(externalLoggerConnectionSettings.RootElement);

                // Returns an empty Kafka message on null settings, the same way the UDP branch
                // does.
                if (kafkaConnectionSettings == null)
                    return new KafkaConnectionSettingsRpcMessage();

                return new KafkaConnectionSettingsRpcMessage
                {
                    ServerAddressWithPortList = kafkaConnectionSettings.ServerAddressWithPortList,
                    Topic = kafkaConnectionSettings.Topic,
                    Configuration = kafkaConnectionSettings.Configuration
                };
            }
            case ExternalLoggerType.TcpSyslogWithTls:
            case ExternalLoggerType.TcpSyslog:
            {
                SyslogTcpConnectionSettings? syslogTcpConnectionSettings = externalLoggerConnectionSettings is null ? null : JsonParser<SyslogTcpConnectionSettings>.Deserialize(externalLoggerConnectionSettings.RootElement);

                // Both TCP logger types end up here and produce the same TCP message subtype.
                if (syslogTcpConnectionSettings == null)
                    return new SyslogTcpConnectionSettingsRpcMessage();

                return new SyslogTcpConnectionSettingsRpcMessage
                {
                    ServerAddress = syslogTcpConnectionSettings.ServerAddress,
                    Port = syslogTcpConnectionSettings.Port,
                    Facility = syslogTcpConnectionSettings.Facility,
                    Format = syslogTcpConnectionSettings.Format
                };
            }
            // Logger types with no branch throw instead of returning a message.
            default:
                throw new ArgumentOutOfRangeException(nameof(externalLoggerType));

        }
    }

    /// <summary>
    /// Delete and UpdateStatus only need the identity, the enabled flag and the type. Their
    /// incoming settings are ignored and stored as null. Add and Update also convert the settings.
    /// </summary>
    public static ExternalLoggerConfig ConvertFromRpcMessage(ModifyExternalLoggerRpcEvent externalLoggerRpcMessage)
    {
        switch (externalLoggerRpcMessage.OperationType)
        {
            case ExternalLoggerOperationType.Delete:
            case ExternalLoggerOperationType.UpdateStatus:
            {
                return new ExternalLoggerConfig()
                {
                    Id = externalLoggerRpcMessage.Config.Id,
                    IsEnabled = externalLoggerRpcMessage.Config.IsEnabled,
                    LoggerType = externalLoggerRpcMessage.Config.LoggerType,
                    ConnectionSettings = null
                };
            }
            case ExternalLoggerOperationType.Add:
            case ExternalLoggerOperationType.Update:
            {
                return new ExternalLoggerConfig()
                {
                    Id = externalLoggerRpcMessage.Config.Id ?? Guid.NewGuid().ToString(),
                    IsEnabled = externalLoggerRpcMessage.Config.IsEnabled,
                    LoggerType = externalLoggerRpcMessage.Config.LoggerType,
                    ConnectionSettings = ConvertFromRpcMessage(externalLoggerRpcMessage.Config.LoggerType, externalLoggerRpcMessage.Config.ConnectionSettings)
                };
            }
            default:
                // Any operation type other than the four handled ones throws.
                throw new InvalidOperationException($"Unsupported operation type: {externalLoggerRpcMessage.OperationType}");

        }
    }

    /// <summary>
    /// The `as` casts check that the runtime message subtype matches the logger type. For example,
    /// a Kafka logger type sent with a syslog settings message casts to null and throws
    /// ArgumentException.
    /// </summary>
    private static JsonDocument ConvertFromRpcMessage(ExternalLoggerType externalLoggerType, ExternalLoggerConnectionSettingsRpcMessage externalLoggerConnectionSettingsRpcMessage)
    {
        switch (externalLoggerType)
        {
            case ExternalLoggerType.UdpSyslog:
            {
                SyslogUdpConnectionSettingsRpcMessage? syslogUdpConnectionSettingsRpcMessage = externalLoggerConnectionSettingsRpcMessage as SyslogUdpConnectionSettingsRpcMessage;

                if (syslogUdpConnectionSettingsRpcMessage == null)
                    throw new ArgumentException("Syslog Logger configuration received in message cannot be null.");

                SyslogUdpConnectionSettings syslogUdpConnectionSettings = new SyslogUdpConnectionSettings
                {
                    ServerAddress = syslogUdpConnectionSettingsRpcMessage.ServerAddress,
                    Port = syslogUdpConnectionSettingsRpcMessage.Port,
                    Facility = syslogUdpConnectionSettingsRpcMessage.Facility,
                    Format = syslogUdpConnectionSettingsRpcMessage.Format
                };

                // The settings are stored as a JsonDocument. Reading them back through JsonParser
                // with the same settings class gives the same fields.
                return JsonParser<SyslogUdpConnectionSettings>.SerializeToDocument(syslogUdpConnectionSettings);
            }
            case ExternalLoggerType.Kafka:
            {
                KafkaConnectionSettingsRpcMessage? kafkaConnectionSettingsRpcMessage = externalLoggerConnectionSettingsRpcMessage as KafkaConnectionSettingsRpcMessage;

                if (kafkaConnectionSettingsRpcMessage == null)
                    throw new ArgumentException("Kafka Logger configuration received in message cannot be null.");

                KafkaConnectionSettings kafkaConnectionSettings = new KafkaConnectionSettings
                {
                    ServerAddressWithPortList = kafkaConnectionSettingsRpcMessage.ServerAddressWithPortList,
                    Topic = kafkaConnectionSettingsRpcMessage.Topic,
                    Configuration = kafkaConnectionSettingsRpcMessage.Configuration
                };

                return JsonParser<KafkaConnectionSettings>.SerializeToDocument(kafkaConnectionSettings);
            }
            case ExternalLoggerType.TcpSyslogWithTls:
            case ExternalLoggerType.TcpSyslog:
            {
                SyslogTcpConnectionSettingsRpcMessage? syslogTcpConnectionSettingsRpcMessage = externalLoggerConnectionSettingsRpcMessage as SyslogTcpConnectionSettingsRpcMessage;

                if (syslogTcpConnectionSettingsRpcMessage == null)
                    throw new ArgumentException("Syslog TCP Logger configuration received in message cannot be null.");

                SyslogTcpConnectionSettings syslogTcpConnectionSettings = new SyslogTcpConnectionSettings
                {
                    ServerAddress = syslogTcpConnectionSettingsRpcMessage.ServerAddress,
                    Port = syslogTcpConnectionSettingsRpcMessage.Port,
                    Facility = syslogTcpConnectionSettingsRpcMessage.Facility,
                    Format = syslogTcpConnectionSettingsRpcMessage.Format
                };

                return JsonParser<SyslogTcpConnectionSettings>.SerializeToDocument(syslogTcpConnectionSettings);
            }
            default:
                throw new ArgumentOutOfRangeException(nameof(externalLoggerType));
        }
    }

    /// <summary>
    /// Most values map to the Serilog facility with the same name. The exceptions are Kern, which
    /// maps to Kernel, and Authpriv, which maps to Auth2. Unmapped values throw.
    /// </summary>
    public static Facility ConvertToSerilogSyslogFacility(SyslogFacility syslogFacility)
    {
        return syslogFacility switch
        {
            SyslogFacility.Kern => Facility.Kernel,
            SyslogFacility.User => Facility.User,
            SyslogFacility.Mail => Facility.Mail,
            SyslogFacility.Daemon => Facility.Daemon,
            SyslogFacility.Auth => Facility.Auth,
            SyslogFacility.Syslog => Facility.Syslog,
            SyslogFacility.Lpr => Facility.LPR,
            SyslogFacility.News => Facility.News,
            SyslogFacility.Uucp => Facility.UUCP,
            SyslogFacility.Cron => Facility.Cron,
            SyslogFacility.Authpriv => Facility.Auth2,
            SyslogFacility.Ftp => Facility.FTP,
            SyslogFacility.Ntp => Facility.NTP,
            SyslogFacility.LogAudit => Facility.LogAudit,
            SyslogFacility.LogAlert => Facility.LogAlert,
            SyslogFacility.Cron2 => Facility.Cron2,
            SyslogFacility.Local0 => Facility.Local0,
            SyslogFacility.Local1 => Facility.Local1,
            SyslogFacility.Local2 => Facility.Local2,
            SyslogFacility.Local3 => Facility.Local3,
            SyslogFacility.Local4 => Facility.Local4,
            SyslogFacility.Local5 => Facility.Local5,
            SyslogFacility.Local6 => Facility.Local6,
            SyslogFacility.Local7 => Facility.Local7,
            _ => throw new ArgumentOutOfRangeException(nameof(syslogFacility), syslogFacility, null)
        };
    }

    /// <summary>
    /// Only RFC5424 is supported; any other format throws.
    /// </summary>
    internal static SyslogFormat ConvertToSyslogFormat(SyslogOutputFormat syslogOutputFormat)
    {
        return syslogOutputFormat switch
        {
            SyslogOutputFormat.RFC5424 => SyslogFormat.RFC5424, //RFC5424 is closer to CEF tuple due to service based syslog should include Hostname, Service Name
            _ => throw new ArgumentOutOfRangeException(nameof(syslogOutputFormat), syslogOutputFormat, null)
        };
    }

    internal static SecurityProtocol GetKafkaSecurityProtocol(KafkaConfigurationSettings kafkaConfigurationSettings)
    {
        // The match is exact and case-sensitive. For example, "SSL" maps to Ssl, but "ssl" throws.
        return kafkaConfigurationSettings.SecurityProtocol switch
        {
            "PLAINTEXT" => SecurityProtocol.Plaintext,
            "SASL_PLAINTEXT" => SecurityProtocol.SaslPlaintext,
            "SASL_SSL" => SecurityProtocol.SaslSsl,
            "SSL" => SecurityProtocol.Ssl,
            _ => throw new ArgumentOutOfRangeException(nameof(kafkaConfigurationSettings), kafkaConfigurationSettings, null)
        };
    }

    internal static SaslMechanism? GetKafkaSaslMechanism(KafkaConfigurationSettings kafkaConfigurationSettings)
    {
        // A null mechanism returns null, so no SASL mechanism is chosen. Any unrecognised non-null
        // string throws.
        return kafkaConfigurationSettings.SaslMechanism switch
        {
            "PLAIN" => SaslMechanism.Plain,
            "SCRAM-SHA-256" => SaslMechanism.ScramSha256,
            "SCRAM-SHA-512" => SaslMechanism.ScramSha512,
            null => null,
            _ => throw new ArgumentOutOfRangeException(nameof(kafkaConfigurationSettings), kafkaConfigurationSettings, null)
        };
    }
}
