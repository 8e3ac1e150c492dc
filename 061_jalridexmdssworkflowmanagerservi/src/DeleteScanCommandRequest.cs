/*
 * Request naming the scan to delete, the storage echoed back on success, and optional retention
 * handling for the cleanup job.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal class DeleteScanCommandRequest : LogRequest, IRequest<DeleteScanCommandResponse>
{
    internal StorageDto? Storage { get; init; }

    internal required string ScanId { get; init; }

    public DeleteHandling? OnDemandDeleteHandling { get; set; }
}
