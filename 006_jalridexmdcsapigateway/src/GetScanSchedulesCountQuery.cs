/*
 * Returns the number of scan schedules configured on one storage, wrapped in a response DTO. The
 * storage is loaded by the id given at construction, and its schedule list count is reported.
 */
namespace jalridex.mdcs.api.gateway
{
    using jalridex.mdcs.data.layer;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Models = jalridex.mdcs.models;

    internal sealed class GetScanSchedulesCountQuery : IGetScanSchedulesCountQuery
    {
        #region Private members

        private readonly IStorageProvider _storageProvider;
        private readonly string _storageId;

        #endregion

        #region Constructors

        public GetScanSchedulesCountQuery(IStorageProvider storageProvider, string storageId)
        {
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _storageId = storageId ?? throw new ArgumentNullException(nameof(storageId));
        }

        #endregion

        #region Public methods

        public async Task<GetScanSchedulesCountDto> Execute(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before the storage lookup, so a cancelled request never
            // reaches the provider.
            cancellationToken.ThrowIfCancellationRequested();

            // A missing storage reports zero; the schedule list is used without a null check, so a
            // missing list throws instead of reporting zero.
            Models.Storage storage = await _storageProvider.GetById(_storageId, cancellationToken).ConfigureAwait(false);

            // The null-conditional stops only at storage; for example, a storage with 4 schedules
            // gives 4, and a missing storage gives 0.
            return new GetScanSchedulesCountDto
            {
                ScanSchedulesCount = storage?.ScanConfig.ScanSchedules.Count ?? 0
            };
        }

        #endregion
    }
}
