/*
 * Checks whether a JSON document of Kafka settings allows one test message to be delivered, and
 * returns true or false instead of throwing. The outer connection settings are deserialized first,
 * then their nested configuration. SASL protocols are rejected unless a mechanism, username and
 * password are all present. A ProducerConfig with a 5 second message timeout is then built, and
 * one keyed message is produced to the configured topic on any partition. Failures inside the try
 * are logged with the settings' log template.
 */
using Confluent.Kafka;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdcs.logging.service;

public sealed class KafkaConnectionTester : IExternalLoggerConnectionTester, IDisposable
{
    public async Task<bool> TestConnection(
        System.Text.Json.JsonDocument externalLoggerConnectionSettings,
        CancellationToken cancellationToken = default)
    {
        // Only cancellation that happens before any work throws here. Cancellation during
        // ProduceAsync is caught below and is reported as false.
        cancellationToken.ThrowIfCancellationRequested();

        // This call sits outside the try, so exceptions from it reach the caller. The catch block
        // depends on kafkaConnectionSettings to build its log message.
        var kafkaConnectionSettings =
            JsonParser<KafkaConnectionSettings>.Deserialize(externalLoggerConnectionSettings.RootElement);

        try
        {
            var kafkaConfiguration =
                JsonParser<KafkaConfigurationSettings>.Deserialize(kafkaConnectionSettings.Configuration);
            if (kafkaConfiguration == null)
            {
                TemplateLog logInfo = kafkaConnectionSettings.GetLogInfo();

                Log.Error("Failed to deserialize Kafka configuration (" + logInfo.Template + ")",
                    logInfo.DataObjects);
                return false;
            }

            // Only SaslPlaintext and SaslSsl require credentials. All three must be non-null,
            // though empty strings pass this check.
            if (ExternalLoggerConfigConverter.GetKafkaSecurityProtocol(kafkaConfiguration) ==
                SecurityProtocol.SaslPlaintext
                || ExternalLoggerConfigConverter.GetKafkaSecurityProtocol(kafkaConfiguration) ==
                SecurityProtocol.SaslSsl)
            {
                if (kafkaConfiguration.SaslMechanism == null || kafkaConfiguration.SaslUsername == null ||
                    kafkaConfiguration.SaslPassword == null)
                {
                    TemplateLog logInfo = kafkaConnectionSettings.GetLogInfo();

                    Log.Error("Missing configuration options for Kafka SASL configuration (" + logInfo.Template + ")",
                        logInfo.DataObjects);
                    return false;
                }
            }

            // MessageTimeoutMs 5000 limits the wait for delivery to about 5 seconds. After that
            // the produce fails and the catch returns false.
            var producerConfig = new ProducerConfig
            {
                BootstrapServers = kafkaConnectionSettings.ServerAddressWithPortList,
                SecurityProtocol = ExternalLoggerConfigConverter.GetKafkaSecurityProtocol(kafkaConfiguration),
                SaslMechanism = ExternalLoggerConfigConverter.GetKafkaSaslMechanism(kafkaConfiguration),
                SaslUsername = kafkaConfiguration.SaslUsername,
                SaslPassword = kafkaConfiguration.SaslPassword,
                SslCaLocation = kafkaConfiguration.SslCaLocation,
                SslCertificateLocation = kafkaConfiguration.SslCertificateLocation,
                SslKeyLocation = kafkaConfiguration.SslKeyLocation,
                SslKeyPassword = kafkaConfiguration.SslKeyPassword,
                MessageTimeoutMs = 5000
            };

            using var producer =
                new ProducerBuilder<string, string>(producerConfig).Build();
            // ProduceAsync completes only after the delivery report arrives, so reaching the
            // return means the broker accepted the message. The producer is disposed when the
            // method exits.
            await producer.ProduceAsync(new TopicPartition(kafkaConnectionSettings.Topic!, Partition.Any),
                new Message<string, string>
                {
                    Key = "Connection test",
                    Value = "Successful connection test",
                }, cancellationToken);

            return true;
        }
        catch (Exception ex)
        {
            TemplateLog logInfo = kafkaConnectionSettings.GetLogInfo();
            var template = "Unable to test connection to kafka server " + logInfo.Template;
            Log.Error(ex, template, logInfo.DataObjects);

            return false;
        }
    }
    
    /// <summary>
    /// There is nothing to release, because each test creates and disposes its own producer.
    /// </summary>
    public void Dispose()
    {
        
    }
}
