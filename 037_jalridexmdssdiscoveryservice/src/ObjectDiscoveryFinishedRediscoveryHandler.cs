/*
 * Handles the end of an object's rediscovery. Cancelled scans and events with no download
 * information are skipped. Otherwise the handler finds the object's entry in the scan, clears its
 * failure state, makes sure each listed file version has an entry, clears that entry's failures,
 * and publishes a ready-for-scan event per version and then one for the object. Each call runs
 * inside its own trace span and dependency-injection scope, and the scope is passed to
 * CreateFileVersionEntry so that version creation resolves services from it. Every event carries
 * the incoming message priority and the current tenant id.
 */
namespace jalridex.mdss.discovery.service;

using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using ObjectType = jalridex.mdss.discovery.ObjectType;
using Serilog;

internal sealed class ObjectDiscoveryFinishedRediscoveryHandler(IObjectEntryService objectEntryService,
    IDiscoveredObjectEventPublisher discoveredObjectEventPublisher,
    IServiceScopeFactory serviceScopeFactory,
    ITraceService traceService,
    IEventBusTenantProvider eventBusTenantProvider)
    : IObjectDiscoveryFinishedHandler
{
    private readonly IDiscoveredObjectEventPublisher _discoveredObjectEventPublisher = discoveredObjectEventPublisher;
    private readonly IObjectEntryService _objectEntryService = objectEntryService;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private readonly ITraceService _traceService = traceService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    public async Task Handle(DiscoveryData discoveryData, ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent, CancellationToken cancellationToken)
    {
        // Cancellation is checked once, before the span and scope are created; the later awaits
        // get the token.
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("HandleFinished", ActivityKind.Server);
        tracer.AddAttribute("Finished_Type", "Rediscovery_ObjectFinishedDiscoveryHandler");

        // The scope lives until the method returns, so it covers creation of every version entry.
        using var scope = _serviceScopeFactory.CreateScope();

        // this is to stop rediscovery of scans that are cancelled
        if (discoveryData.Scan.DiscoveryState == DiscoveryState.Cancelled
            || discoveryData.Scan.ScanningState == ScanningState.Cancelled)
        {
            Log.Information("Scan with ID {ScanId} and {ExecutionId} was already cancelled", discoveryData.Scan.Id, discoveryData.Scan.ExecutionId);
            return;
        }

        var objectInformation = objectDiscoveryFinishedEvent.ObjectInformation;

        var downloadObjectInformation = objectDiscoveryFinishedEvent.DownloadObjectInformation;

        // Without download information no ready-for-scan event can be built, so the object and all
        // its versions are skipped.
        if (downloadObjectInformation == null)
        {
            return;
        }

        // The lookup is limited to the event's scan id. A missing entry ends handling quietly:
        // unlike versions, the file entry is never created here.
        var objectToReprocess = await _objectEntryService.GetObjectEntryInScanId(objectDiscoveryFinishedEvent.ScanId, objectInformation.Path, objectInformation.Hash, cancellationToken);

        if (objectToReprocess == null)
        {
            return;
        }

        await _objectEntryService.ClearObjectFailedProperties(objectToReprocess, cancellationToken);
        // Version events are published before the file's own event below.
        await ClearVersionFailedPropertiesAndPublish(objectDiscoveryFinishedEvent, discoveryData, scope, cancellationToken);

        await _discoveredObjectEventPublisher.PublishObjectReadyForScanEvent(EventsCreateHelper.Create(
            objectToReprocess.Id,
            ObjectType.File,
            downloadObjectInformation,
            discoveryData.ScanWorkflowSnapshotDto,
            [],
            objectDiscoveryFinishedEvent.MessagePriority, _eventBusTenantProvider.TenantId), discoveryData.ScanWorkflowSnapshotDto, cancellationToken);
    }

    private async Task ClearVersionFailedPropertiesAndPublish(ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        DiscoveryData discoveryData, IServiceScope scope,
        CancellationToken cancellationToken)
    {
        // A null version list means only the file itself is reprocessed.
        if (objectDiscoveryFinishedEvent.FileVersionsInformation == null)
        {
            return;
        }

        foreach (var version in objectDiscoveryFinishedEvent.FileVersionsInformation)
        {
            // Missing version entries are created first, so every version has an id to clear and
            // publish.
            var versionToReprocess = await CreateFileVersionEntry.CreateIfNonExistentVersionEntry(discoveryData, objectDiscoveryFinishedEvent, version.ObjectInformation, scope, cancellationToken);

            await _objectEntryService.ClearObjectFailedProperties(versionToReprocess, cancellationToken);

            await _discoveredObjectEventPublisher.PublishObjectReadyForScanEvent(EventsCreateHelper.Create(
                versionToReprocess.Id,
                ObjectType.FileVersion,
                version.DownloadObjectInformation,
                discoveryData.ScanWorkflowSnapshotDto,
                [],
                objectDiscoveryFinishedEvent.MessagePriority, _eventBusTenantProvider.TenantId), discoveryData.ScanWorkflowSnapshotDto, cancellationToken);
        }
    }
}
