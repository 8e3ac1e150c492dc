using jalridex.optel;

namespace jalridex.mdss.optel;

/// <summary>
/// Public interface for managing product telemetry.
/// </summary>
public interface IMdssTelemetryManager : IDisposable
{
    /// <summary>
    /// Reconfigures the telemetry services with a new configuration.
    /// Any dynamically added or modified configurations will be overwritten.
    /// </summary>
    /// <param name="telemetryConfig">The new telemetry configuration.</param>
    void Reconfigure(TelemetryConfig telemetryConfig);
}
