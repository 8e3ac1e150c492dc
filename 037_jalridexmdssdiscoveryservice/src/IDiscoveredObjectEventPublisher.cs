/*
 * Publishes an ObjectReadyForScanEvent together with the ScanWorkflowSnapshotDto it belongs to.
 * Unlike the bus method of the same name, this takes the snapshot as an extra input.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal interface IDiscoveredObjectEventPublisher
{
    Task PublishObjectReadyForScanEvent(
        ObjectReadyForScanEvent objectReadyForScanEvent,
        ScanWorkflowSnapshotDto scanWorkflowSnapshotDto,
        CancellationToken cancellationToken = default);
}
