/*
 * Declares storage and queries for scans: per-storage lookups, add, update with a MongoDB
 * UpdateDefinition, and single or bulk delete. It also covers counts of finished instant and
 * scheduled scans, report queries, sequence lookup, stats and filtered paging.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer
{
    public interface IScanProvider
    {
        Task<IEnumerable<Scan>> GetScansByStorageId(string storageId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Narrows the storage's scans to those whose ids appear in scanIds.
        /// </summary>
        Task<IEnumerable<Scan>> GetScansFromListByStorageId(string storageId, IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
        Task<bool> Add(Scan scan, CancellationToken cancellationToken = default);
        Task<bool> Update(string scanId, UpdateDefinition<Scan> updateDefinition, CancellationToken cancellationToken = default);
        Task<bool> Delete(string scanId, CancellationToken cancellationToken = default);
        Task<DbDeleteResult> DeleteMany(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
        Task<Scan> GetById(string scanId, CancellationToken cancellationToken = default);
        Task<Scan> GetOneByScanTypeAndStorage(string storageId, ScanType scanType, CancellationToken cancellationToken = default);
        Task<Scan> GetLastCompletedScanByStorageAndScanType(string storageId, CancellationToken cancellationToken = default);
        Task<long> CountFinishedInstantScans(string storageId, CancellationToken cancellationToken = default);
        Task<long> CountFinishedScheduledScans(string storageId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Real-time scans are excluded whatever their age.
        /// </summary>
        Task<IEnumerable<Scan>> GetNonRealTimeScansOlderThan(DateTime date, CancellationToken cancellationToken = default);
        Task<IEnumerable<Scan>> GetScansReport(ScansReportFilter scansReportFilter, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same filter as GetScansReport, so a caller can pair a page of report results
        /// with its total.
        /// </summary>
        Task<long> CountScansReport(ScansReportFilter scansReportFilter, CancellationToken cancellationToken = default);
        /// <summary>
        /// Needs the full Scan, not just its id, together with a filter, to produce a
        /// ScanSequenceResult.
        /// </summary>
        Task<ScanSequenceResult> GetScanSequence(Scan scan, ScanSequenceFilter scanSequenceFilter, CancellationToken cancellationToken = default);
        /// <summary>
        /// Streams pages of scans matching the given scan types plus one discovery state and one
        /// scanning state, 1000 per page by default.
        /// </summary>
        IAsyncEnumerable<IEnumerable<Scan>> GetAllPaginated(IEnumerable<ScanTypeFilter> scanTypes, DiscoveryState discoveryState, ScanningState scanningState, int pageSize = 1000, CancellationToken cancellationToken = default);
        Task<ScanStats> GetScanStats(string scanId, CancellationToken cancellationToken = default);
    }
}
