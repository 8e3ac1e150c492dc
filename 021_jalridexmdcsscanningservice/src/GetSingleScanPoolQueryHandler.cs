/*
 * Resolves one scan pool as a DTO, either from a cache by id or from the repository's default pool
 * for a type. A non-blank id takes precedence: the type is then ignored, and a cache miss returns
 * not-found with no fallback. On the type path, the stored pool's scan instances are fetched
 * through a nested mediator query and converted with it. Every failure path shares one not-found
 * response.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class GetSingleScanPoolQueryHandler(ICachedProvider<ScanPoolDto> scanPoolCachedProvider, IScanPoolRepository scanPoolRepository, IMediator mediator) : IRequestHandler<GetSingleScanPoolQueryRequest, GetSingleScanPoolQueryResponse>
    {
        private ICachedProvider<ScanPoolDto> _scanPoolCachedProvider = scanPoolCachedProvider;
        private IScanPoolRepository _scanPoolRepository = scanPoolRepository;
        private IMediator _mediator = mediator;

        public async Task<GetSingleScanPoolQueryResponse> Handle(GetSingleScanPoolQueryRequest request, CancellationToken cancellationToken)
        {
            // Cancellation is checked once up front, before any cache or repository call.
            cancellationToken.ThrowIfCancellationRequested();

            // A whitespace-only id counts as absent, so " " with a type set takes the default-pool
            // path.
            if (!string.IsNullOrWhiteSpace(request.SingleScanPoolFilter?.ScanPoolId))
            {
                // For Cached scan pool that is already mapped
                var cachedScanPool = await _scanPoolCachedProvider.GetById(request.SingleScanPoolFilter.ScanPoolId, cancellationToken);

                // A cached entry is already a DTO, so it is returned without loading scan
                // instances.
                return cachedScanPool is null
                    ? GetNotFoundResponse()
                    : new GetSingleScanPoolQueryResponse
                    {
                        ScanPool = cachedScanPool,
                        Result = HandlerResponse.ResultType.Success,
                        ResponseMessage = "Successful request",
                        ResponseKey = "REST_API_MSG_SUCCESS"
                    };
            }

            // Reached only when no usable id was given.
            if (request.SingleScanPoolFilter?.ScanPoolType is not null)
            {
                // The nullable filter value is unwrapped and cast by value to ScanInstanceType.
                var defaultScanPool = await _scanPoolRepository.GetDefault((ScanInstanceType)request.SingleScanPoolFilter.ScanPoolType.Value, cancellationToken);
                if (defaultScanPool is null)
                {
                    return GetNotFoundResponse();
                }

                // For ScanPool from DB that needs to be mapped to DTO
                var mappedScanPool = await GetSingleScanPool(defaultScanPool, cancellationToken);
                // Null here means the instance query failed, so control falls through to not-found
                // below.
                if (mappedScanPool is not null)
                {
                    return new GetSingleScanPoolQueryResponse
                    {
                        ScanPool = mappedScanPool,
                        Result = HandlerResponse.ResultType.Success,
                        ResponseMessage = "Successful request",
                        ResponseKey = "REST_API_MSG_SUCCESS",
                    };
                }
            }

            // Covers a filter with neither id nor type, as well as a failed mapping.
            return GetNotFoundResponse();
        }

        /// <summary>
        /// Sends a GetMultipleScanInstancesQueryRequest filtered by the pool's id. It converts only
        /// when the response is non-null, Success and has a non-null instance list, so an empty
        /// list still yields a DTO.
        /// </summary>
        private async Task<ScanPoolDto?> GetSingleScanPool(ScanPool scanPool, CancellationToken cancellationToken)
        {
            var response = await _mediator.Send(new GetMultipleScanInstancesQueryRequest
            {
                MultipleScanInstancesFilter = new MultipleScanInstancesFilter
                {
                    ScanPoolId = scanPool.Id,
                },
            }, cancellationToken);

            return response is not null && response.Result == HandlerResponse.ResultType.Success && response.ScanInstances is not null
                ? ScanPoolConverter.ConvertToDto(scanPool, response.ScanInstances)
                : null;
        }

        /// <summary>
        /// Leaves ScanPool unset, so callers see null alongside Fail_NotFound.
        /// </summary>
        private static GetSingleScanPoolQueryResponse GetNotFoundResponse()
        {
            return new GetSingleScanPoolQueryResponse
            {
                Result = HandlerResponse.ResultType.Fail_NotFound,
                ResponseMessage = "We were unable to retrieve the Scan Pool. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_POOL_NOT_FOUND",
            };
        }
    }
}
