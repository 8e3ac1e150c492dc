namespace jalridex.mdcs.logging.service;

/// <summary>
/// The JSON held in a Kafka logger's Configuration: security protocol ("PLAINTEXT", "SSL",
/// "SASL_PLAINTEXT", "SASL_SSL") and, for SASL, the mechanism and credentials.
/// </summary>
internal sealed class KafkaConfigurationSettings
{
    public string? SecurityProtocol { get; init; }

    public string? SaslMechanism { get; init; }

    public string? SaslUsername { get; init; }

    public string? SaslPassword { get; init; }
}
