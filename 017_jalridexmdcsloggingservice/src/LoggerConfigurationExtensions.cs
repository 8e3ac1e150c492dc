/*
 * Registers a Kafka sink wrapped in periodic batching on a Serilog sink configuration. The public
 * overload supplies defaults: broker localhost:9092, topic "logs", 50 events per batch, a 5 second
 * period and plaintext security. It forwards to a private overload that packs the broker, SASL and
 * SSL options into a ProducerConfig. The last overload builds the KafkaDisposableSink, wraps it in
 * a PeriodicBatchingSink and adds it to the configuration.
 */
using Confluent.Kafka;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Sinks.PeriodicBatching;

namespace jalridex.mdcs.logging.service;

public static class LoggerConfigurationExtensions
{
    /// <summary>
    /// Here topic comes before the SASL and SSL parameters, but the private overload takes it after
    /// them. Arguments are forwarded by position, so changing either signature can silently swap
    /// string arguments.
    /// </summary>
    public static LoggerConfiguration KafkaDisposableSink(this LoggerSinkConfiguration loggerConfiguration,
        string bootstrapServers = "localhost:9092",
        int batchSizeLimit = 50,
        int period = 5,
        SecurityProtocol securityProtocol = SecurityProtocol.Plaintext,
        SaslMechanism? saslMechanism = null,
        string topic = "logs",
        string? saslUsername = null,
        string? saslPassword = null,
        string? sslCaLocation = null,
        string? sslCertificateLocation = null,
        string? sslKeyLocation = null,
        string? sslKeyPassword = null,
        string? messageKey = null,
        Action<IProducer<string, byte[]>, Error>? errorHandler = null,
        Action<IProducer<string, byte[]>, LogMessage>? internalLogHandler = null,
        ITextFormatter? formatter = null)
    {
        // The null passed after topic is the topicDecider, so this path always gives the sink a
        // fixed topic and no per-event selector.
        return KafkaDisposableSink(loggerConfiguration, bootstrapServers, batchSizeLimit, period, securityProtocol,
            saslMechanism,
            saslUsername, saslPassword, sslCaLocation, sslCertificateLocation, sslKeyLocation, sslKeyPassword, topic, null,
            messageKey, errorHandler, internalLogHandler,
            formatter);
    }

    private static LoggerConfiguration KafkaDisposableSink(this LoggerSinkConfiguration loggerConfiguration,
        string bootstrapServers,
        int batchSizeLimit,
        int period,
        SecurityProtocol securityProtocol,
        SaslMechanism? saslMechanism,
        string? saslUsername,
        string? saslPassword,
        string? sslCaLocation,
        string? sslCertificateLocation,
        string? sslKeyLocation,
        string? sslKeyPassword,
        string? topic,
        Func<LogEvent, string?>? topicDecider,
        string? messageKey,
        Action<IProducer<string, byte[]>, Error>? errorHandler,
        Action<IProducer<string, byte[]>, LogMessage>? internalLogHandler,
        ITextFormatter? formatter)
    {
        // Extension-call syntax resolves to the overload taking a ProducerConfig. Only the broker
        // list and the security settings are set, and every other producer option keeps its
        // library default.
        var sink = loggerConfiguration.KafkaDisposableSink(new ProducerConfig
            {
                BootstrapServers = bootstrapServers,
                SecurityProtocol = securityProtocol,
                SaslMechanism = saslMechanism,
                SaslUsername = saslUsername,
                SaslPassword = saslPassword,
                SslCaLocation = sslCaLocation,
                SslCertificateLocation = sslCertificateLocation,
                SslKeyLocation = sslKeyLocation,
                SslKeyPassword = sslKeyPassword
            }, topic, batchSizeLimit,
            period, topicDecider, messageKey, errorHandler, internalLogHandler, formatter);
        return sink;
    }

    private static LoggerConfiguration KafkaDisposableSink(this LoggerSinkConfiguration loggerConfiguration,
        ProducerConfig producerConfig,
        string? topic,
        int batchSizeLimit,
        int period,
        Func<LogEvent, string?>? topicDecider, string? messageKey,
        Action<IProducer<string, byte[]>, Error>? errorHandler,
        Action<IProducer<string, byte[]>, LogMessage>? internalLogHandler,
        ITextFormatter? formatter)
    {
        // The Kafka sink receives the producer settings, the topic, the formatter, the message key
        // and both handlers unchanged.
        var kafkaSink = new KafkaDisposableSink(producerConfig, topic, topicDecider, formatter, messageKey,
            errorHandler, internalLogHandler);

        // period is a count of seconds, so the default of 5 gives a 5 second flush interval, while
        // batchSizeLimit caps how many events go into one batch.
        var batchingSinkOptions = new PeriodicBatchingSinkOptions
        {
            BatchSizeLimit = batchSizeLimit,
            Period = TimeSpan.FromSeconds(period)
        };

        // The batching wrapper queues events and passes them to the Kafka sink in batches, so
        // events are not sent one at a time as they are logged.
        var sink = new PeriodicBatchingSink(kafkaSink, batchingSinkOptions);

        return loggerConfiguration.Sink(sink);
    }
}
