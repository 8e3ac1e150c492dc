/*
 * Builds a Serilog logger from a list of external logger entries. It always writes to a PostgreSQL
 * "logs" table and the console, plus one extra sink per entry: UDP syslog, TCP syslog with or
 * without TLS, or Kafka. CreateSerilogLogger calls CreateLoggerConfiguration, which starts from
 * the database sink, adds a sink for each entry's type, then adds Namespace and UTC timestamp
 * enrichers. Console output and log-context enrichment are added afterwards. Batch sizes and the
 * Kafka flush period come from environment variables with fallbacks. Each sink reads its settings
 * from the entry's JSON connection settings.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using NpgsqlTypes;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.PeriodicBatching;
using Serilog.Sinks.Syslog;
using Formatting = Serilog.Formatting;
using PostgreSQL = Serilog.Sinks.PostgreSQL;
using SYSLOG = Serilog.Sinks.Syslog;

namespace jalridex.mdcs.logging.service;

internal sealed class SerilogLoggerBuilder : ISerilogLoggerBuilder
{
    private const string PostgreSqlUrlEnvVar = "POSTGRESQL_URL";
    private const string ExternalLoggerNamespace = "ExternalLogger";

    /// <summary>
    /// Creates a configured Serilog logger based on the external logger settings,
    /// including database and console sinks.
    /// </summary>
    public ILogger CreateSerilogLogger(IEnumerable<ExternalLogger> externalLoggerConnectionSettingsList)
    {
        var loggerConfiguration = CreateLoggerConfiguration(externalLoggerConnectionSettingsList);

        loggerConfiguration.WriteTo.Console(
            outputTemplate: "[{Timestamp: MM/dd/yyy HH:mm:ss}] [{Level}] {Message:lj}{NewLine}");

        // FromLogContext copies properties pushed through LogContext onto each event, and the
        // PostgreSQL column writers read LogType, Category and TenantId from those properties.
        // Enrichers apply to every sink regardless of the order in which they were registered.
        loggerConfiguration.Enrich.FromLogContext();

        return loggerConfiguration.CreateLogger();
    }

    private static LoggerConfiguration CreateLoggerConfiguration(
        IEnumerable<ExternalLogger> externalLoggers)
    {
        // The database sink is added before the loop, so a logger with no external entries still
        // writes to PostgreSQL and the console.
        var configuration =
            CreateLoggerDatabaseConfiguration(GetSerilogBatchPostingLimitEnv());

        foreach (var externalLogger in externalLoggers)
        {
            // This generic deserialization runs for every entry, but its result is used only in
            // the unknown-type log message. Each Configure method parses the same JSON again into
            // its own settings type.
            var connectionSettings =
                JsonParser<ExternalLoggerConnectionSettings>.Deserialize(
                    externalLogger.ConnectionSettings,
                    new ExternalLoggerConnectionSettingsJsonConverter());

            switch (externalLogger.LoggerType)
            {
                case ExternalLoggerType.UdpSyslog:
                    ConfigureUdpSyslogLogger(configuration, externalLogger);
                    break;
                case ExternalLoggerType.Kafka:
                    ConfigureKafkaLogger(configuration, externalLogger);
                    break;
                case ExternalLoggerType.TcpSyslog:
                    ConfigureTcpSyslogLogger(configuration, externalLogger, false);
                    break;
                case ExternalLoggerType.TcpSyslogWithTls:
                    ConfigureTcpSyslogLogger(configuration, externalLogger, true);
                    break;
                // An unknown type is logged through the static Log and skipped, and the loop
                // continues with the remaining entries.
                default:
                    Log.Error(
                        "Received unknown logger connection type while creating logger configuration ({LoggerType})",
                        connectionSettings.GetType());
                    break;
            }
        }

        configuration
            .Enrich.WithProperty("Namespace", ExternalLoggerNamespace)
            .Enrich.With<UtcTimestampEnricher>();

        return configuration;
    }

    /// <summary>
    /// The default of 1000 applies only when no argument is given. The single caller passes the
    /// environment value, which defaults to 100.
    /// </summary>
    private static LoggerConfiguration CreateLoggerDatabaseConfiguration(int serilogBatchPostingLimit = 1000)
    {
        // No minimum level is set on this sink, so it receives every level down to Verbose. The
        // schema and table are created from the column options if they are missing.
        var config = new LoggerConfiguration()
            .WriteTo.PostgreSQL(
                GetPostgreSqlConnectionString(),
                "logs",
                GetPostgreSqlColumnOptions(),
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                formatProvider: CultureInfo.InvariantCulture,
                batchSizeLimit: serilogBatchPostingLimit,
                needAutoCreateTable: true,
                needAutoCreateSchema: true
            );

        return config;
    }

    private static string GetPostgreSqlConnectionString()
    {
        // POSTGRESQL_URL supplies the whole connection string, and there is no fallback value.
        return Environment.GetEnvironmentVariable(PostgreSqlUrlEnvVar)!;
    }

    private static Dictionary<string, PostgreSQL.ColumnWriterBase> GetPostgreSqlColumnOptions()
    {
        // The keys are table column names. SinglePropertyColumnWriter copies one named event
        // property, which here is Id, LogType, Category or TenantId. Timestamp, LastUpdated and
        // CreatedAt all receive the event timestamp. Level is stored as an integer, and Properties
        // holds every event property as jsonb.
        return new Dictionary<string, PostgreSQL.ColumnWriterBase>
        {
            { "Id", new PostgreSQL.SinglePropertyColumnWriter("Id", PostgreSQL.PropertyWriteMethod.Raw, NpgsqlDbType.Text) },
            { "Timestamp", new PostgreSQL.TimestampColumnWriter(NpgsqlDbType.Timestamp) },
            { "Level", new PostgreSQL.LevelColumnWriter(false, NpgsqlDbType.Integer) },
            { "LogType", new PostgreSQL.SinglePropertyColumnWriter("LogType", PostgreSQL.PropertyWriteMethod.Raw, NpgsqlDbType.Integer) },
            { "Category", new PostgreSQL.SinglePropertyColumnWriter("Category", PostgreSQL.PropertyWriteMethod.Raw, NpgsqlDbType.Integer) },
            { "RenderedMessage", new PostgreSQL.RenderedMessageColumnWriter(NpgsqlDbType.Text) },
            { "Properties", new PostgreSQL.PropertiesColumnWriter(NpgsqlDbType.Jsonb) },
            { "LastUpdated", new PostgreSQL.TimestampColumnWriter(NpgsqlDbType.Timestamp) },
            { "CreatedAt", new PostgreSQL.TimestampColumnWriter(NpgsqlDbType.Timestamp) },
            { "TenantId", new PostgreSQL.SinglePropertyColumnWriter("TenantId", PostgreSQL.PropertyWriteMethod.Raw, NpgsqlDbType.Text) }
        };
    }

    /// <summary>
    /// For example, "250" gives 250, while blank, "abc", "0" or "-5" all give 100, because values
    /// below 1 are rejected.
    /// </summary>
    private static int GetSerilogBatchPostingLimitEnv()
    {
        const int defaultValue = 100;

        string? envVariable = Environment.GetEnvironmentVariable("SERILOG_BATCH_POSTING_LIMIT");
        if (string.IsNullOrWhiteSpace(envVariable)) return defaultValue;

        var ok = int.TryParse(envVariable, out int limit);
        if (!ok || limit < 1) return defaultValue;
        return limit;
    }

    /// <summary>
    /// This reader has no lower bound, unlike the PostgreSQL limit, so "0" or "-3" is passed
    /// through unchanged.
    /// </summary>
    private static int GetKafkaBatchPostingLimitEnv()
    {
        const int defaultValue = 50;

        string? envVariable = Environment.GetEnvironmentVariable("KAFKA_BATCH_POSTING_LIMIT");
        if (string.IsNullOrWhiteSpace(envVariable)) return defaultValue;

        var ok = int.TryParse(envVariable, out int limit);
        if (!ok) return defaultValue;
        return limit;
    }

    /// <summary>
    /// The value is in seconds, so "10" gives a 10 second flush period. Negative numbers are not
    /// rejected here either.
    /// </summary>
    private static int GetKafkaBatchPostingPeriodEnv()
    {
        const int defaultValue = 5;

        string? envVariable = Environment.GetEnvironmentVariable("KAFKA_BATCH_POSTING_PERIOD");
        if (string.IsNullOrWhiteSpace(envVariable)) return defaultValue;

        var ok = int.TryParse(envVariable, out int period);
        if (!ok) return defaultValue;
        return period;
    }

    /// <summary>
    /// The app name comes from ProductName, which may be null. The batch limit is read again from
    /// the environment on each call.
    /// </summary>
    private static void ConfigureUdpSyslogLogger(LoggerConfiguration configuration, ExternalLogger externalLogger)
    {
        SyslogUdpConnectionSettings connectionSettings =
            JsonParser<SyslogUdpConnectionSettings>.Deserialize(externalLogger.ConnectionSettings.RootElement);

        configuration
            .WriteTo.UdpSyslog(
                connectionSettings.ServerAddress,
                connectionSettings.Port,
                EnvironmentVariable.ProductName,
                ExternalLoggerConfigConverter.ConvertToSyslogFormat(connectionSettings.Format),
                ExternalLoggerConfigConverter.ConvertToSerilogSyslogFacility(connectionSettings.Facility),
                new PeriodicBatchingSinkOptions
                    { BatchSizeLimit = GetSerilogBatchPostingLimitEnv() }
            );
    }

    /// <summary>
    /// The plain and TLS TCP variants share this setup. They differ only in UseTls and the
    /// certificate callback added below.
    /// </summary>
    private static void ConfigureTcpSyslogLogger(LoggerConfiguration configuration,
        ExternalLogger externalLogger, bool useTls)
    {
        var connectionSettings =
            JsonParser<SyslogTcpConnectionSettings>.Deserialize(externalLogger.ConnectionSettings.RootElement);
        // Octet-counting framing prefixes each syslog message with its length, following RFC 6587.
        var tcpSyslogConfig = new SyslogTcpConfig
        {
            Host = connectionSettings.ServerAddress,
            Port = connectionSettings.Port,
            Formatter = GetFormatter(
                ExternalLoggerConfigConverter.ConvertToSyslogFormat(connectionSettings.Format),
                EnvironmentVariable.ProductName,
                ExternalLoggerConfigConverter.ConvertToSerilogSyslogFacility(connectionSettings.Facility)),
            Framer = new MessageFramer(FramingType.OCTET_COUNTING),
            UseTls = useTls
        };
        // An exception while registering this sink is logged as a warning instead of propagating,
        // so the remaining entries are still configured.
        try
        {
            if (!useTls)
            {
                configuration.WriteTo.TcpSyslog(tcpSyslogConfig);
            }
            else
            {
                // The callback runs on each TLS handshake and reads the environment variable every
                // time, so a change to the variable applies to later connections without
                // rebuilding the logger.
                tcpSyslogConfig.CertValidationCallback = (_, _, _, sslErrors) =>
                {
                    //Get TLS Ignore Certificates Environment variable
                    string certValidationEnvVariable =
                        Environment.GetEnvironmentVariable(EnvironmentVariable
                            .ExternalLoggerTcpTlsIgnoreCertificatesEnvName)!;

                    // The parse result is ignored. If parsing fails, the out value is the enum's
                    // zero value. Numeric text also parses, so "7" yields 7; if 7 matches no
                    // member, the default branch throws.
                    _ = Enum.TryParse(certValidationEnvVariable, out CertificateValidationType certificateValidationType);

                    switch (certificateValidationType)
                    {
                        case CertificateValidationType.Strict:
                        {
                            if (sslErrors == SslPolicyErrors.None)
                            {
                                return true;
                            }

                            Log.Warning("SSL Certificate validation errors: {SslErrors}", sslErrors);
                            return false;
                        }
                        // The check uses equality, not flag tests, so only a clean result or chain
                        // errors alone pass. Chain errors combined with a name mismatch are
                        // rejected.
                        case CertificateValidationType.Lenient:
                        {
                            bool valid = sslErrors == SslPolicyErrors.None ||
                                         sslErrors == SslPolicyErrors.RemoteCertificateChainErrors;

                            if (!valid)
                            {
                                Log.Warning("SSL Certificate validation errors: {SslErrors}", sslErrors);
                            }

                            return valid;
                        }
                        // This mode accepts the server certificate whatever errors were reported.
                        case CertificateValidationType.None:
                        {
                            return true;
                        }
                        default:
                            // This throw happens inside the handshake callback, long after
                            // configuration, so the catch below does not cover it.
                            throw new InvalidEnumArgumentException(
                                nameof(certificateValidationType),
                                (int)certificateValidationType,
                                typeof(CertificateValidationType));
                    }
                };

                configuration.WriteTo.TcpSyslog(tcpSyslogConfig);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to configure TLS certificate validation:");
        }
    }

    /// <summary>
    /// Any format other than RFC3164 falls through to the RFC5424 formatter.
    /// </summary>
    private static SYSLOG.ISyslogFormatter GetFormatter(SyslogFormat format, string appName, Facility facility)
    {
        return format switch
        {
            SyslogFormat.RFC3164 => new Rfc3164Formatter(facility, appName),
            SyslogFormat.RFC5424 or _ => new Rfc5424Formatter(facility, appName)
        };
    }

    private static void ConfigureKafkaLogger(LoggerConfiguration configuration, ExternalLogger externalLogger)
    {
        KafkaConnectionSettings connectionSettings =
            JsonParser<KafkaConnectionSettings>.Deserialize(externalLogger.ConnectionSettings.RootElement);

        var kafkaConfiguration = JsonParser<KafkaConfigurationSettings>.Deserialize(connectionSettings.Configuration);
        // With no configuration, the entry is logged and no Kafka sink is added; other sinks are
        // unaffected. Unlike the connection tester, this path does not check that SASL settings
        // are complete.
        if (kafkaConfiguration == null)
        {
            TemplateLog logInfo = connectionSettings.GetLogInfo();

            Log.Error("Failed to deserialize Kafka configuration (" + logInfo.Template + ")",
                logInfo.DataObjects);
            return;
        }

        // Null SASL credentials are replaced with empty strings. The message key names
        // EventTimestamp, the property the logging service pushes onto each event.
        configuration.WriteTo.KafkaDisposableSink(connectionSettings.ServerAddressWithPortList, batchSizeLimit: GetKafkaBatchPostingLimitEnv(), period: GetKafkaBatchPostingPeriodEnv(),
            securityProtocol: ExternalLoggerConfigConverter.GetKafkaSecurityProtocol(kafkaConfiguration),
            saslMechanism: ExternalLoggerConfigConverter.GetKafkaSaslMechanism(kafkaConfiguration),
            topic: connectionSettings.Topic,
            saslUsername: kafkaConfiguration.SaslUsername ?? string.Empty,
            saslPassword: kafkaConfiguration.SaslPassword ?? string.Empty,
            sslCaLocation: kafkaConfiguration.SslCaLocation,
            sslCertificateLocation: kafkaConfiguration.SslCertificateLocation,
            sslKeyLocation: kafkaConfiguration.SslKeyLocation,
            sslKeyPassword: kafkaConfiguration.SslKeyPassword,
            messageKey: "EventTimestamp");
    }
}
