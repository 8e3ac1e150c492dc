using MediatR;
using jalridex.mdss.core.application.Features.ScanWorkflowSnapshots.Queries.GetScanWorkflowSnapshotById;
using jalridex.mdss.core.domain;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.storage;
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using Serilog;
using GetScanQueryHandler = jalridex.mdss.core.application.Features.Scans.Queries.GetScanById.GetScanQueryHandler;
using GetScanRequest = jalridex.mdss.core.application.Features.Scans.Queries.GetScanById.GetScanQuery;
using GetScanWorkflowSnapshotByIdHandler = jalridex.mdss.core.application.Features.ScanWorkflowSnapshots.Queries.GetScanWorkflowSnapshotById.GetScanWorkflowSnapshotByIdQueryHandler;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Publishes that an object is ready for scanning. The scan workflow snapshot is supplied alongside
/// the event.
/// </summary>
internal interface IDiscoveredObjectEventPublisher
{
    Task PublishObjectReadyForScanEvent(
        ObjectReadyForScanEvent objectReadyForScanEvent,
        ScanWorkflowSnapshotDto scanWorkflowSnapshotDto,
        CancellationToken cancellationToken = default);
}
