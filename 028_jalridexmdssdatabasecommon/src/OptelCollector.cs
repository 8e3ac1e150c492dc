using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

/// <summary>
/// Metric and trace collector for OTEL
/// </summary>
[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public record OptelCollector
{
    /// <summary>
    /// Metric endpoint
    /// </summary>
    public required OptelCollectorEndpoint MetricEndpoint { get; init; }

    /// <summary>
    /// Trace endpoint
    /// </summary>
    public required OptelCollectorEndpoint TraceEndpoint { get; init; }
};
