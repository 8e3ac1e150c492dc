/*
 * Handles an object discovery failure during an on-demand scan. It finds the object entry in the
 * event's scan by path and hash, marks it failed with an OnDemandFailedException, then writes the
 * process log. The whole sequence runs inside a HandleFailed span tagged with this handler's fail
 * type.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdss.optel;
using System.Diagnostics;
using jalridex.optel;

namespace jalridex.mdss.discovery.service;

internal sealed class ObjectDiscoveryFailedOnDemandHandler(IObjectEntryService objectEntryService, IProcessLogService processLogService, ITraceService traceService) : IObjectDiscoveryFailedHandler
{
    private readonly IObjectEntryService objectEntryService = objectEntryService;
    private readonly IProcessLogService processLogService = processLogService;
    private readonly ITraceService traceService = traceService;

    public async Task Handle(DiscoveryData discoveryData, ObjectDiscoveryFailedEvent objectDiscoveryFailedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using ITelemetrySpanWrapper? tracer = this.traceService.StartActiveSpan(
            "HandleFailed", ActivityKind.Server, null, null);
        tracer.AddAttribute("Fail_Type", "OnDemand_ObjectFailedDiscoveryHandler");

        // A missing hash is passed as an empty string rather than null.
        var objectReceived = await this.objectEntryService.GetObjectEntryInScanId(objectDiscoveryFailedEvent.ScanId,
            objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.Path,
            objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.Hash ?? string.Empty,
            cancellationToken);

        // When no entry matches, nothing is marked or logged, and the failure is dropped without
        // any log line.
        if (objectReceived == null)
        {
            return;
        }

        await this.objectEntryService.SetObjectEntryAsFailed(objectReceived,
                new OnDemandFailedException(
                    $"Failed to scan file {objectReceived.Name} on demand, it might not exist on storage anymore\n"),
                cancellationToken);
        // Runs only after the entry is marked failed, and logs the stored entry's Id rather than
        // the event's object id.
        await this.processLogService.LogFileDiscoveryFailedEvent(objectReceived.Id, objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.Path, objectDiscoveryFailedEvent.FailedReason, discoveryData.Scan, discoveryData.Storage, cancellationToken);
    }
}
