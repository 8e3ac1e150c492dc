using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

/// <summary>
/// Telemetry configuration for the application
/// </summary>
[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
public record TelemetryConfig
{
    /// <summary>
    /// Flag to enable or disable telemetry
    /// </summary>
    public required bool IsEnabled { get; init; }

    /// <summary>
    /// Flag to enable or disable auto-instrumentation
    /// </summary>
    public required bool AutoInstrumentation { get; init; }

    /// <summary>
    /// Collection of collectors
    /// </summary>
    public required OptelCollector[] OptelCollectors { get; init; }
};
