/*
 * Rejects a scan pool whose name another stored pool already uses, loading all pools on each call.
 * The pool's own record is skipped by id, so an update may keep its current name.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning.service
{
    internal class ScanPoolValidatorHandler : IRequestHandler<ScanPoolValidatorRequest, ScanPoolValidatorResponse>
    {
        private readonly IScanPoolRepository _scanPoolRepository;

        public ScanPoolValidatorHandler(IScanPoolRepository scanPoolRepository)
        {
            // Fails at construction rather than on the first request.
            _scanPoolRepository = scanPoolRepository ?? throw new ArgumentNullException(nameof(scanPoolRepository));
        }

        public async Task<ScanPoolValidatorResponse> Handle(ScanPoolValidatorRequest request, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var existingScanPools = await _scanPoolRepository.GetAll(cancellationToken);
            // Both comparisons ignore case. With a stored pool of id "1" named "Pool-A", a request
            // with id "1" and name "pool-a" passes, while id "2" with name "POOL-A" matches.
            var matchingNameScanPool = existingScanPools.FirstOrDefault(o => !string.Equals(o.Id, request.ScanPool.Id, StringComparison.OrdinalIgnoreCase) && string.Equals(o.Name, request.ScanPool.Name, StringComparison.OrdinalIgnoreCase));

            if (matchingNameScanPool is null)
            {
                return new ScanPoolValidatorResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                };
            }

            // Only a duplicate name produces Fail_BadRequest; no other rule is checked.
            return new ScanPoolValidatorResponse
            {
                Result = HandlerResponse.ResultType.Fail_BadRequest,
                ResponseMessage = "We were unable to validate the provided Scan Pool because one with the same name already exists.",
                ResponseKey = "REST_API_MSG_VALIDATE_SCAN_POOL_FAILED_NAME_EXISTS",
            };
        }
    }
}
