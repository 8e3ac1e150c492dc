/*
 * Handles finished-discovery events for on-demand scans, resolving the file and file-version
 * repositories from a DI scope created for each call. For a cancelled scan it hands those
 * repositories to HandleFileAlreadyCancelled. Otherwise it creates any missing version entries and
 * publishes one ready-for-scan event per version. It then publishes the file's event using the id
 * already on the event's ObjectInformation. Every event carries the event's Passwords, priority
 * and the bus tenant id.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.optel;
using System.Diagnostics;

namespace jalridex.mdss.discovery.service;

internal sealed partial class ObjectDiscoveryFinishedOnDemandHandler(
    IDiscoveredObjectEventPublisher discoveredObjectEventPublisher,
    IServiceScopeFactory serviceScopeFactory,
    ITraceService traceService,
    jalridex.mdss.eventbus.common.IEventBusTenantProvider eventBusTenantProvider
) : IObjectDiscoveryFinishedHandler
{
    private readonly IDiscoveredObjectEventPublisher _discoveredObjectEventPublisher = discoveredObjectEventPublisher;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private readonly ITraceService _traceService = traceService;
    private readonly jalridex.mdss.eventbus.common.IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    public async Task Handle(
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        CancellationToken cancellationToken
    )
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("HandleFinished", kind: ActivityKind.Server);
        tracer.AddAttribute("Finished_Type", "OnDemand_ObjectFinishedDiscoveryHandler");
        // The scope is disposed when Handle returns, so the repositories and the scope passed to
        // the helpers are valid only for this call.
        using var scope = _serviceScopeFactory.CreateScope();
        var fileRepository = scope.ServiceProvider.GetRequiredService<IFileRepository>();
        var fileVersionRepository = scope.ServiceProvider.GetRequiredService<IFileVersionRepository>();
        // If the scan was cancelled, we can skip the processing of the file
        if (discoveryData.Scan.DiscoveryState == DiscoveryState.Cancelled ||
            discoveryData.Scan.ScanningState == ScanningState.Cancelled)
        {
            // The cancelled path returns straight after its handler, so no versions are created
            // and no events are published.
            await HandleFileAlreadyCancelled(discoveryData, objectDiscoveryFinishedEvent, fileRepository, fileVersionRepository, cancellationToken);
            return;
        }

        // With no download information nothing is published, not even events for the file's
        // versions.
        if (objectDiscoveryFinishedEvent.DownloadObjectInformation is null)
        {
            return;
        }

        // Version events are published before the file's own event.
        await CreateVersionEntryAndPublishEvent(discoveryData, objectDiscoveryFinishedEvent, scope, cancellationToken);

        // Publish the ready-for-scan event for the file
        await _discoveredObjectEventPublisher.PublishObjectReadyForScanEvent(
            EventsCreateHelper.Create(objectDiscoveryFinishedEvent.ObjectInformation.Id,
                ObjectType.File,
                objectDiscoveryFinishedEvent.DownloadObjectInformation,
                discoveryData.ScanWorkflowSnapshotDto,
                objectDiscoveryFinishedEvent.Passwords,
                objectDiscoveryFinishedEvent.MessagePriority,
                _eventBusTenantProvider.TenantId),
            discoveryData.ScanWorkflowSnapshotDto,
            cancellationToken);
    }

    private async Task CreateVersionEntryAndPublishEvent(
        DiscoveryData discoveryData,
        ObjectDiscoveryFinishedEvent objectDiscoveryFinishedEvent,
        IServiceScope scope,
        CancellationToken cancellationToken
    )
    {
        // A null version list does nothing, and the file event is still published by the caller.
        if (objectDiscoveryFinishedEvent.FileVersionsInformation is null)
        {
            return;
        }

        foreach (var fileVersion in objectDiscoveryFinishedEvent.FileVersionsInformation)
        {
            // Check if the version already exists in the database
            var file = await CreateFileVersionEntry.CreateIfNonExistentVersionEntry(
                discoveryData,
                objectDiscoveryFinishedEvent,
                fileVersion.ObjectInformation,
                scope,
                cancellationToken);

            // The version event uses the id of the entry returned for this version, not the parent
            // file's id.
            await _discoveredObjectEventPublisher.PublishObjectReadyForScanEvent(
                EventsCreateHelper.Create(file.Id,
                    ObjectType.FileVersion,
                    fileVersion.DownloadObjectInformation,
                    discoveryData.ScanWorkflowSnapshotDto,
                    objectDiscoveryFinishedEvent.Passwords,
                    objectDiscoveryFinishedEvent.MessagePriority,
                    _eventBusTenantProvider.TenantId),
                discoveryData.ScanWorkflowSnapshotDto,
                cancellationToken);
        }
    }
}
