using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

/// <summary>
/// Endpoint for OTEL collector
/// </summary>
[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public record OptelCollectorEndpoint
{
    /// <summary>
    /// Endpoint url
    /// </summary>
    public required string EndpointUrl { get; init; }

    /// <summary>
    /// Endpoint api key
    /// </summary>
    public string? EndpointApiKey { get; init; }

    /// <summary>
    /// Protocol
    /// </summary>
    public required OptelCollectorEndpointProtocol Protocol { get; init; }
};
