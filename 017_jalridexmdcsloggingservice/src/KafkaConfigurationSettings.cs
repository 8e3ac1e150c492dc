namespace jalridex.mdcs.logging.service;

/// <summary>
/// The JSON held in a Kafka logger's Configuration: security protocol ("PLAINTEXT", "SSL",
/// "SASL_PLAINTEXT", "SASL_SSL"), for SASL the mechanism and credentials, and for SSL the CA
/// location and the client certificate, key and key password.
/// </summary>
internal sealed class KafkaConfigurationSettings
{
    public string? SecurityProtocol { get; init; }

    public string? SaslMechanism { get; init; }

    public string? SaslUsername { get; init; }

    public string? SaslPassword { get; init; }

    public string? SslCaLocation { get; init; }

    public string? SslCertificateLocation { get; init; }

    public string? SslKeyLocation { get; init; }

    public string? SslKeyPassword { get; init; }
}
