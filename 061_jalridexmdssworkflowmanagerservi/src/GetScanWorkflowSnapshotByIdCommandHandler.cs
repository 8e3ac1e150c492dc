/*
 * Fetches one scan workflow snapshot by id through the cached provider and returns it converted to
 * a DTO, or a not-found result when it is missing.
 */
using jalridex.mdss.core.infrastructure;
using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class GetScanWorkflowSnapshotByIdCommandHandler : IRequestHandler<GetScanWorkflowSnapshotByIdCommandRequest, GetScanWorkflowSnapshotByIdCommandResponse>
{
    /// <summary>
    /// Built by the same factory method that the add and delete handlers call, but typed as the
    /// base interface, so only reads are used here.
    /// </summary>
    private readonly ICachedProvider<ScanWorkflowSnapshotCacheDto> _scanWorkflowSnapshotCachedProvider;

    public GetScanWorkflowSnapshotByIdCommandHandler(ICachedProviderFactory cachedProviderFactory)
    {
        _scanWorkflowSnapshotCachedProvider = cachedProviderFactory.CreateScanWorkflowSnapshotCachedProvider();
    }

    public async Task<GetScanWorkflowSnapshotByIdCommandResponse> Handle(GetScanWorkflowSnapshotByIdCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanWorkflowSnapshotCache = await _scanWorkflowSnapshotCachedProvider.GetById(request.ScanWorkflowSnapshotId, cancellationToken);
        // A miss sets only Result, with no response key or message. This differs from the add and
        // delete handlers, and nothing is logged.
        if (scanWorkflowSnapshotCache is null)
        {
            return new GetScanWorkflowSnapshotByIdCommandResponse
            {
                Result = HandlerResponse.ResultType.ResultFailedNotFound
            };
        }

        // The conversion happens only on a hit, so the converter never sees null.
        var scanWorkflowSnapshotDto = ScanWorkflowSnapshotConverter.ConvertToDto(scanWorkflowSnapshotCache);

        return new GetScanWorkflowSnapshotByIdCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ScanWorkflowSnapshot = scanWorkflowSnapshotDto
        };
    }
}
