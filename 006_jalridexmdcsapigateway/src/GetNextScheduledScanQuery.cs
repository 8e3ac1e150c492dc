/*
 * Reports how many scan schedules a storage has and which schedule runs next. A missing storage,
 * missing scan configuration, or empty schedule list all produce a count of zero with no next
 * scan.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetNextScheduledScanQuery : IGetNextScheduledScanQuery
    {
        private readonly IStorageProvider _storageProvider;
        private readonly string _storageId;

        public GetNextScheduledScanQuery(string storageId, IStorageProvider storageProvider)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        }

        public async Task<ScheduledScanInfoDto> Execute(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            Models.Storage storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);

            // The null-conditional chain makes a null storage, ScanConfig or ScanSchedules compare
            // as not true. All of these take the zero-count path, so the code below can
            // dereference the list safely.
            if (storage == null || storage.ScanConfig?.ScanSchedules?.Any() != true)
            {
                return new ScheduledScanInfoDto()
                {
                    ScheduledScansCount = 0
                };
            }

            // The earliest NextScanTime wins. OrderBy is stable, so among schedules with equal
            // times the first in list order is chosen.
            Models.ScanSchedule nextScheduledScan = storage.ScanConfig.ScanSchedules.OrderBy(e => e.NextScanTime).First();

            return new ScheduledScanInfoDto
            {
                NextScheduledScan = ScanScheduleToScanScheduleDtoConverter.Convert(nextScheduledScan),
                ScheduledScansCount = storage.ScanConfig.ScanSchedules.Count
            };
        }
    }
}
