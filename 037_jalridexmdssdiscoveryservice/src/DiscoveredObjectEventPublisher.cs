/*
 * Publishes discovery results to the event bus as either a "not scanned" event or a "ready for
 * scan" event. The overload that takes a workflow snapshot checks the snapshot's process flow. A
 * discovery-only workflow produces an ObjectNotScannedEvent carrying the tenant from the event-bus
 * tenant provider, and nothing else is sent. Any other flow forwards the incoming ready-for-scan
 * event as it is. The overload without a snapshot always forwards it. Each call runs inside a
 * trace span named after the method, and the scanning-queue metric is recorded only on the
 * ready-for-scan paths.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal sealed class DiscoveredObjectEventPublisher : IDiscoveredObjectEventPublisher
{
    private readonly ITraceService _traceService;
    private readonly IEventBusService _eventBusService;
    private readonly IMetricsService _metricsService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public DiscoveredObjectEventPublisher(
        IEventBusService eventBusService,
        ITraceService traceService,
        IMetricsService metricsService,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _traceService = traceService;
        _eventBusTenantProvider = eventBusTenantProvider;
        _eventBusService = eventBusService;
        _metricsService = metricsService;
    }

    public async Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent objectReadyForScanEvent,
        ScanWorkflowSnapshotDto scanWorkflowSnapshotDto, CancellationToken cancellationToken = default)
    {
        // The cancellation check comes before the span is opened, so a call that is already
        // cancelled neither traces nor publishes.
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(PublishObjectReadyForScanEvent));

        if (scanWorkflowSnapshotDto.Workflow.ScanProcessFlow == ScanProcessFlowDto.DiscoveryOnly)
        {
            Log.Information(
                "Publishing ObjectNotScannedEvent for Object {ObjectId} with Workflow {WorkflowId}",
                objectReadyForScanEvent.ObjectId, scanWorkflowSnapshotDto.Workflow.Id);

            await _eventBusService.PublishObjectNotScannedEvent(new ObjectNotScannedEvent
            {
                MessagePriority = objectReadyForScanEvent.MessagePriority,
                ObjectId = objectReadyForScanEvent.ObjectId,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

            // Returning here skips the scanning-queue metric, because the object is not queued for
            // scanning.
            return;
        }

        Log.Information("Publishing ObjectDiscoveredEvent for Object {ObjectId} with Workflow {WorkflowId}",
            objectReadyForScanEvent.ObjectId, scanWorkflowSnapshotDto.Workflow.Id);

        await _eventBusService.PublishObjectReadyForScanEvent(objectReadyForScanEvent, cancellationToken);
        // The metric is recorded only after the publish has been awaited, so a publish that throws
        // is never counted.
        _metricsService.Record(() => { _metricsService.FileAddedInScanningProcessQueue(); });
    }

    /// <summary>
    /// This overload skips the workflow check and always publishes the ready-for-scan event.
    /// </summary>
    public async Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent objectReadyForScanEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan(nameof(PublishObjectReadyForScanEvent));

        Log.Information("Publishing ObjectReadyForScanEvent for Object {ObjectId}", objectReadyForScanEvent.ObjectId);

        await _eventBusService.PublishObjectReadyForScanEvent(objectReadyForScanEvent, cancellationToken);
        _metricsService.Record(() => { _metricsService.FileAddedInScanningProcessQueue(); });
    }
}
