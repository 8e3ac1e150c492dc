/*
 * Starts trace spans from the configured ActivitySource. It returns an EmptyScope when telemetry
 * is disabled or StartActivity yields no activity, which happens, for example, when no listener
 * samples it. Otherwise the new activity is enriched and wrapped in a TracingWrapper.
 */
using System.Diagnostics;

namespace jalridex.mdss.optel;

using jalridex.optel;

internal sealed class TraceService(IOptelActivitySource optelTrace, IMdssOptelEnricher mdssOptelEnricher) : ITraceService, IJalridexTraceService
{
    public IOptelActivitySource OptelTrace { get; init; } = optelTrace;

    private readonly IMdssOptelEnricher _mdssOptelEnricher = mdssOptelEnricher;

    public ITelemetrySpanWrapper StartActiveSpan(string name,
        ActivityKind kind = ActivityKind.Server,
        string? parentId = null,
        IEnumerable<KeyValuePair<string, object?>>? tags = null)
    {
        if (!OptelTrace.IsTelemetryEnabled())
        {
            return new EmptyScope();
        }
        var activity = OptelTrace.GetActivitySource().StartActivity(name, kind, parentId, tags);
        if (activity == null)
        {
            return new EmptyScope();
        }

        // Enrichment runs only on a real activity, so EmptyScope results carry no enriched tags.
        _mdssOptelEnricher.Enrich(activity);
        return new TracingWrapper(activity);
    }
}
