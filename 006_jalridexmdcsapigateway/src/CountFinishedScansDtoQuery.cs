/*
 * Returns the number of finished scans for one storage, split into instant and scheduled counts,
 * by asking the scan provider twice and putting both numbers into one DTO. The provider and
 * storage ID are fixed when the object is built, so each instance answers for a single storage and
 * Execute can be called more than once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;

namespace jalridex.mdcs.api.gateway
{
    internal sealed class CountFinishedScansDtoQuery : ICountFinishedScansDtoQuery
    {
        private readonly IScanProvider _scanProvider;
        private readonly string _storageId;

        public CountFinishedScansDtoQuery(IScanProvider scanProvider, string storageId)
        {
            _scanProvider = scanProvider ?? throw new ArgumentNullException("scanProvider");
            _storageId = storageId ?? throw new ArgumentNullException("storageId");
        }

        public async Task<FinishedScansCountDto> Execute(CancellationToken cancellationToken = default)
        {
            // Stops before any provider call if the token is already cancelled; cancellation after
            // this point is left to the provider calls, which receive the same token.
            cancellationToken.ThrowIfCancellationRequested();

            var finishedInstantScansCount = await _scanProvider
                .CountFinishedInstantScans(_storageId, cancellationToken)
                .ConfigureAwait(false);

            // This count starts only after the first one has finished, so a scan that finishes in
            // between can make the two numbers reflect different moments.
            var finishedScheduledScansCount = await _scanProvider.CountFinishedScheduledScans(_storageId, cancellationToken)
                .ConfigureAwait(false);

            return new FinishedScansCountDto
            {
                Instant = finishedInstantScansCount,
                Scheduled = finishedScheduledScansCount
            };
        }
    }
}
