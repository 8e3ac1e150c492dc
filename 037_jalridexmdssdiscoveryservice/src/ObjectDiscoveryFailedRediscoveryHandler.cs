/*
 * Handles object discovery failures for rediscovery scans, following the same sequence as the
 * on-demand handler but recording a ReprocessObjectFailedException and its own Fail_Type tag. Each
 * call opens a HandleFailed span, and the using declaration closes it when Handle returns or an
 * exception escapes.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdss.optel;
using System.Diagnostics;
using jalridex.optel;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Reprocessing looks up the entry of the event's scan by path and hash, marks it failed and
/// logs it. When no entry is found, the failure is dropped silently.
/// </summary>
internal sealed class ObjectDiscoveryFailedRediscoveryHandler(
    IObjectEntryService objectEntryService,
    IProcessLogService processLogService,
    ITraceService traceService) : IObjectDiscoveryFailedHandler
{
    private readonly IObjectEntryService objectEntryService = objectEntryService;
    private readonly IProcessLogService processLogService = processLogService;
    private readonly ITraceService traceService = traceService;

    public async Task Handle(DiscoveryData discoveryData, ObjectDiscoveryFailedEvent objectDiscoveryFailedEvent, CancellationToken cancellationToken)
    {
        // Cancellation is checked once on entry; after that the token is only handed on to the
        // awaited service calls.
        cancellationToken.ThrowIfCancellationRequested();
        using ITelemetrySpanWrapper? tracer = this.traceService.StartActiveSpan(
            "HandleFailed", ActivityKind.Server, null, null);

        tracer.AddAttribute("Fail_Type", "Rediscovery_ObjectFailedDiscoveryHandler");

        // An absent hash is sent to the lookup as an empty string.
        var objectReceived = await this.objectEntryService.GetObjectEntryInScanId(objectDiscoveryFailedEvent.ScanId, objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.Path, objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.Hash ?? string.Empty, cancellationToken);

        if (objectReceived == null)
        {
            return;
        }

        // The entry is marked failed before the log write, so if logging throws, the entry stays
        // failed.
        await this.objectEntryService.SetObjectEntryAsFailed(objectReceived,
            new ReprocessObjectFailedException($"Failed to reprocess file {objectReceived.Name}, it might not exist on storage anymore"),
            cancellationToken);

        // Uses the stored entry's Id but takes the path and failure reason from the event.
        await this.processLogService.LogFileDiscoveryFailedEvent(
            objectReceived.Id,
            objectDiscoveryFailedEvent.ObjectDiscoveryFailedInformation.Path,
            objectDiscoveryFailedEvent.FailedReason,
            discoveryData.Scan,
            discoveryData.Storage,
            cancellationToken);
    }
}
