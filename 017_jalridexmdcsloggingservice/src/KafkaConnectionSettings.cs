using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// Represents the connection settings for Kafka.
/// </summary>
internal sealed class KafkaConnectionSettings : ExternalLoggerConnectionSettings
{
    /// <summary>
    /// Gets or sets the list of server addresses to connect to.
    /// </summary>
    /// <remarks>
    /// Contains host and port information in the format of "host:port". Separated by a comma.
    /// </remarks>
    public required string ServerAddressWithPortList
    {
        // The value is not parsed or checked by this class.
        get; init;
    }

    /// <summary>
    /// Gets or sets the topic to which logs will be sent.
    /// </summary>
    public required string Topic
    {
        get; init;
    }

    /// <summary>
    /// Gets or sets the configuration to use when connecting to Kafka and acquiring a producer instance.
    /// </summary>
    /// <remarks>
    /// Optional, it can include the following properties:
    /// SecurityProtocol, SaslMechanism, SaslUsername, SaslPassword, SslCaLocation, SslCertificateLocation, SslKeyLocation, SslKeyPassword.
    /// </remarks>
    public required string Configuration
    {
        // This holds one string of settings. The properties it may contain are listed above; none
        // of them is checked here.
        get; init;
    }
}
