/*
 * Handles an object discovery failure during a regular discovery scan by tracing it and writing a
 * file-discovery-failed process log. Unlike the on-demand and rediscovery handlers, it neither
 * looks up nor marks any object entry; it logs the event's own object id and path directly.
 */
using System.Diagnostics;
using jalridex.mdcs.logging.client;
using jalridex.mdss.optel;
using jalridex.optel;

namespace jalridex.mdss.discovery.service;

internal sealed class ObjectDiscoveryFailedDiscoveryHandler(IProcessLogService processLogService, ITraceService traceService) : IObjectDiscoveryFailedHandler
{
    private readonly IProcessLogService processLogService = processLogService;
    private readonly ITraceService traceService = traceService;

    public async Task Handle(DiscoveryData discoveryData, ObjectDiscoveryFailedEvent objectDiscoveryFailedEvent, CancellationToken cancellationToken)
    {
        // Checked before the span starts, so a cancelled call opens no span.
        cancellationToken.ThrowIfCancellationRequested();
        using ITelemetrySpanWrapper? tracer = this.traceService.StartActiveSpan(
            "HandleFailed", ActivityKind.Server, null, null);

        // All failure handlers use the same span name, so this attribute is what tells their spans
        // apart.
        tracer.AddAttribute("Fail_Type", "Discovery_ObjectFailedDiscoveryHandler");

        await this.processLogService.LogFileDiscoveryFailedEvent(
            objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.ObjectId,
            objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.Path,
            objectDiscoveryFailedEvent.FailedReason,
            discoveryData.Scan,
            discoveryData.Storage,
            cancellationToken);
    }
}
