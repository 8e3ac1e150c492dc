using jalridex.optel;
using System.Diagnostics;

namespace jalridex.mdss.optel;

/// <summary>
/// Public interface for OpenTelemetry tracing.
/// </summary>
public interface ITraceService : IJalridexTraceService
{
    /// <inheritdoc cref="ITelemetrySpanWrapper.StartActiveSpan(string, ActivityKind, string?, IEnumerable{KeyValuePair{string, object?}}?)"/>
    new ITelemetrySpanWrapper StartActiveSpan(string name, ActivityKind kind = ActivityKind.Server, string? parentId = null,
        IEnumerable<KeyValuePair<string, object?>>? tags = null);
}
