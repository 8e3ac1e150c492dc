using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Configuration for the Telemetry Service
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public record TelemetryConfigDto
{
    /// <summary>
    /// Enable the Telemetry Service Solution.
    /// If this value is set to false, no telemetry data will be sent to the designated collectors and no configuration will be taken from collectors.
    /// </summary>
    public required bool IsEnabled { get; init; }

    /// <summary>
    /// Enables the Jalridex telemetry service to communicate telemetry data directly to Jalridex
    /// </summary>
    public bool? SendTelemetryToJalridex { get; init; }

    /// <summary>
    /// Instruct the Consumer App to attempt to Enable Auto-Instrumentation
    /// </summary>
    public bool? AutoInstrumentation { get; init; }

    /// <summary>
    /// Should provide a list of Optel Collectors the app uses for Metrics and/or Trace
    /// </summary>
    public IEnumerable<OptelCollectorDto>? OptelCollectors { get; init; }
}

/// <summary>
/// Represents the configuration details of an Optel collector.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public sealed record OptelCollectorDto
{
    /// <summary>
    /// The metric endpoint configuration for the OptelCollector.
    /// </summary>
    public required OptelCollectorEndpointDto MetricEndpoint { get; init; }

    /// <summary>
    /// The trace endpoint configuration for the OptelCollector.
    /// </summary>
    public required OptelCollectorEndpointDto TraceEndpoint { get; init; }

    /// <summary>
    /// Indicates whether the OptelCollector is an Jalridex collector.
    /// </summary>
    public bool? IsJalridexCollector { get; init; } = false;
}

/// <summary>
/// Represents an endpoint configuration for an OpenTelemetry Collector.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
public record OptelCollectorEndpointDto
{
    /// <summary>
    /// The url to the operational collector (e.g. alloy). or to the final lvl-2 collector (e.g. jalridex).
    /// </summary>
    public required string EndpointUrl { get; init; }

    /// <summary>
    /// The apikey to use at the endpoint.
    /// </summary>
    public string? EndpointApiKey { get; init; }

    /// <summary>
    /// The protocol to use for communication with the Optel collector endpoint.
    /// </summary>
    public required OptelCollectorEndpointProtocol Protocol { get; init; }
}
