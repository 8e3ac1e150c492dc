/*
 * Answers a scan query in one of two ways, chosen by QueryToCall. GetById reads a single ScanDto
 * through the cache provider and reports NotFound when it is absent. GetByEventFilter queries the
 * repository and maps each returned Scan to a ScanDto. Any other QueryToCall value throws
 * ArgumentException.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal class GetScanCommandHandler : IRequestHandler<GetScanCommandRequest, GetScanCommandResponse>
{
    private readonly ICachedProvider<ScanDto> _scanCachedProvider;
    private readonly IScanRepository _scanRepository;

    public GetScanCommandHandler(IScanRepository scanRepository, ICachedProvider<ScanDto> scanCachedProvider)
    {
        _scanCachedProvider = scanCachedProvider;
        _scanRepository = scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));
    }

    public async Task<GetScanCommandResponse> Handle(GetScanCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        IEnumerable<ScanDto> scans;

        switch (request.QueryToCall)
        {
            case GetScanQueryToCall.GetById:
                // Only the first ScanId in the filter is looked up; any further ids are ignored.
                ScanDto? scanDto = await _scanCachedProvider.GetById(request.GetScanEvent.ScanId.First(), cancellationToken);
                if (scanDto == null)
                {
                    return CreateNotFoundResponse("REST_API_MSG_UNABLE_TO_GET_SCAN_NOT_FOUND", "We were unable to retrieve the Scan. It could not be found.");
                }

                scans = new[] { scanDto };
                // TotalCount is 1 here, the count of the single-element array.
                return new GetScanCommandResponse { Scans = scans, TotalCount = scans.LongCount(), Result = HandlerResponse.ResultType.Success };
            case GetScanQueryToCall.GetByEventFilter:
                GetScanEventFilterResponse response = await _scanRepository.GetByEventFilter(request.GetScanEvent, cancellationToken);
                // Select is lazy, so the ToScanDto mapping runs each time the caller enumerates
                // Scans.
                scans = response.Scans.Select(x => x.ToScanDto());
                // TotalCount is taken from the repository response rather than counted from Scans.
                return new GetScanCommandResponse { Scans = scans, TotalCount = response.TotalCount, Result = HandlerResponse.ResultType.Success };
        }

        throw new ArgumentException("QueryToCall invalid");
    }

    private static GetScanCommandResponse CreateNotFoundResponse(string responseKey, string responseMessage)
    {
        return new GetScanCommandResponse { Result = HandlerResponse.ResultType.NotFound, ResponseKey = responseKey, ResponseMessage = responseMessage };
    }
}
