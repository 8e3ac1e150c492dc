/*
 * Builds MongoDB filter and sort definitions over scan records and hands them, with the collection
 * name "scans", to the injected database abstraction, which runs every query. Public methods each
 * compose a filter from small static helpers: storage id, scan type, scanning state, name,
 * stop-time bounds. The report methods build the same filter for both the listing and its count,
 * so the two agree. Previous and next neighbours are found by filtering on start time relative to
 * a given scan and taking the first row of a sorted query. Every sort orders by StartTime, either
 * ascending or descending.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.data.layer;

public sealed class ScanProvider : IScanProvider
{
  /// <summary>
  /// Sole dependency, set once in the constructor; every query and write goes through it.
  /// </summary>
  private readonly IDatabase _database;

  public ScanProvider(IDatabase database)
  {
    // Failing fast here means no method below has to guard against a missing database.
    _database = database ?? throw new ArgumentNullException(nameof(database));
  }

  public Task<Scan> GetById(string scanId, CancellationToken cancellationToken = default)
  {
    var idFilter = Builders<Scan>.Filter.Eq(e => e.Id, scanId);
    return _database.GetOneByFilter<Scan>(idFilter, "scans", null, cancellationToken);
  }

  public Task<long> CountFinishedInstantScans(string storageId, CancellationToken cancellationToken = default)
  {
    // Matches scans of this storage whose state is Completed, Failed or Cancelled and whose type
    // is Instant.
    var filter = FilterInstantFinishedScans(storageId);
    return _database.CountByFilter<Scan>(filter, "scans", cancellationToken);
  }

  public Task<long> CountFinishedScheduledScans(string storageId, CancellationToken cancellationToken = default)
  {
    var filter = FilterScheduledFinishedScans(storageId);
    return _database.CountByFilter<Scan>(filter, "scans", cancellationToken);
  }

  /// <summary>
  /// Unlike the "finished" filters, this one keeps only the Completed state and accepts both the
  /// Instant and Scheduled types. Results are ordered by StartTime and then paged by startIndex and
  /// count.
  /// </summary>
  private Task<IEnumerable<Scan>> GetLastCompletedScansByStorageAndScanType(string storageId,
    SortDirectionFilter sortDirectionFilter, int startIndex, int count,
    CancellationToken cancellationToken = default)
  {
    var filter = FilterCompletedScans(storageId);
    var sortDefinition = FilteredBySortDirection(sortDirectionFilter);
    return _database.GetAllPagedByFilterAndSort<Scan>(filter, sortDefinition, startIndex, count,
      "scans", cancellationToken);
  }

  public async Task<Scan> GetLastCompletedScanByStorageAndScanType(string storageId,
    CancellationToken cancellationToken = default)
  {
    // Descending order with start 0 and count 1 yields the completed scan with the latest
    // StartTime. SingleOrDefault returns null when the page is empty.
    return (await GetLastCompletedScansByStorageAndScanType(storageId, SortDirectionFilter.Descending, 0, 1,
      cancellationToken).ConfigureAwait(false)).SingleOrDefault();
  }

  public Task<IEnumerable<Scan>> GetScansByStorageId(string storageId, CancellationToken cancellationToken = default)
  {
    var filter = StorageIdFilter(storageId);
    return _database.GetAllByFilter<Scan>(filter, "scans", cancellationToken);
  }

  public Task<IEnumerable<Scan>> GetScansFromListByStorageId(string storageId, IEnumerable<string> scanIds,
    CancellationToken cancellationToken = default)
  {
    // Both conditions must hold, so ids that belong to another storage are dropped. An empty id
    // list matches no documents.
    var filter = Builders<Scan>.Filter.And(StorageIdFilter(storageId), Builders<Scan>.Filter.In(e => e.Id, scanIds));
    return _database.GetAllByFilter<Scan>(filter, "scans", cancellationToken);
  }

  public Task<Scan> GetOneByScanTypeAndStorage(string storageId, ScanType scanType,
    CancellationToken cancellationToken = default)
  {
    // Several scans may share a storage and type, and no sort is given here, so which one comes
    // back is not fixed by this code.
    return _database.GetOneByFilter<Scan>(StorageIdAndScanTypeFilter(storageId, scanType),
      "scans", null, cancellationToken);
  }

  public Task<IEnumerable<Scan>> GetNonRealTimeScansOlderThan(DateTime date,
    CancellationToken cancellationToken = default)
  {
    // NewFiles scans are excluded. The bound is inclusive, so a scan whose StopTime equals date is
    // returned.
    return _database.GetAllByFilter<Scan>(
      Builders<Scan>.Filter.And(Builders<Scan>.Filter.Ne(o => o.ScanType, ScanType.NewFiles),
        Builders<Scan>.Filter.Lte(o => o.StopTime, date)),
      "scans", cancellationToken);
  }

  public Task<bool> Add(Scan scan, CancellationToken cancellationToken = default)
  {
    return _database.InsertOne(scan, "scans", cancellationToken);
  }

  public Task<bool> Update(string scanId, UpdateDefinition<Scan> updateDefinition,
    CancellationToken cancellationToken = default)
  {
    return _database.UpdateOne(scanId, updateDefinition, "scans", cancellationToken);
  }

  public Task<bool> Delete(string scanId, CancellationToken cancellationToken = default)
  {
    return _database.DeleteOne<Scan>(scanId, "scans", cancellationToken);
  }

  public Task<DbDeleteResult> DeleteMany(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
  {
    // Targets every document whose Id is in the list; ids with no match are simply not deleted.
    var filter = Builders<Scan>.Filter.In(e => e.Id, scanIds);
    return _database.DeleteAll<Scan>(filter, "scans", cancellationToken);
  }

  public Task<IEnumerable<Scan>> GetScansReport(ScansReportFilter scansReportFilter,
    CancellationToken cancellationToken = default)
  {
    // Checked up front so a cancelled request builds no filters; afterwards the token is only
    // passed on to the database call.
    cancellationToken.ThrowIfCancellationRequested();

    // A paginated report uses Pagination.StartIndex and Count; otherwise the whole filtered set
    // comes back sorted.
    if (scansReportFilter.IsReportPaginated())
    {
      return _database.GetAllPagedByFilterAndSort<Scan>(
        ComposeScansReportFilterDefinition(scansReportFilter.FilterDefinition),
        ComposeScansReportSortDefinition(scansReportFilter.SortDefinition),
        scansReportFilter.Pagination.StartIndex, scansReportFilter.Pagination.Count,
        "scans",
        cancellationToken);
    }

    return _database.GetAllByFilterSorted<Scan>(
      ComposeScansReportFilterDefinition(scansReportFilter.FilterDefinition),
      ComposeScansReportSortDefinition(scansReportFilter.SortDefinition),
      "scans", cancellationToken);
  }

  public Task<long> CountScansReport(ScansReportFilter scansReportFilter,
    CancellationToken cancellationToken = default)
  {
    // Uses the same filter as GetScansReport but ignores sort and pagination, so it gives the
    // total row count behind any one page.
    return _database.CountByFilter(ComposeScansReportFilterDefinition(scansReportFilter.FilterDefinition),
      "scans", cancellationToken);
  }

  public async Task<ScanSequenceResult> GetScanSequence(Scan scan,
    ScanSequenceFilter scanSequenceFilter, CancellationToken cancellationToken = default)
  {
    // The two lookups run one after the other, and either id can be null when no neighbour exists.
    return new ScanSequenceResult
    {
      PreviousScanId = await GetPreviousScanId(scan, scanSequenceFilter, cancellationToken).ConfigureAwait(false),
      NextScanId = await GetNextScanId(scan, scanSequenceFilter, cancellationToken).ConfigureAwait(false)
    };
  }

  public IAsyncEnumerable<IEnumerable<Scan>> GetAllPaginated(IEnumerable<ScanTypeFilter> scanTypes,
    DiscoveryState discoveryState, ScanningState scanningState, int pageSize = 1000,
    CancellationToken cancellationToken = default)
  {
    // The scan-type part may be an empty filter when no types are given, in which case only the
    // two state equalities restrict the results.
    var filter = ComposeFilter(scanTypes, discoveryState, scanningState);
    return _database.GetAllByFilterPaginated<Scan>(filter, "scans", pageSize, cancellationToken);
  }

  private static FilterDefinition<Scan> ComposeFilter(IEnumerable<ScanTypeFilter> scanTypes,
    DiscoveryState discoveryState, ScanningState scanningState)
  {
    // All three parts must match. Filter.Empty from ScanTypeFilterDefinitions adds no condition to
    // the And.
    var generalFilter = new[]
    {
      ScanTypeFilterDefinitions(scanTypes),
      DiscoveryStateFilter(discoveryState),
      ScanningStateFilter(scanningState)
    };

    return Builders<Scan>.Filter.And(generalFilter);
  }

  private async Task<string> GetPreviousScanId(Scan scan,
    ScanSequenceFilter scanSequenceFilter, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Keeps same-storage scans that started strictly earlier. With start times 5, 8, 10 and 12 and
    // the given scan at 10, the candidates are 5 and 8. A second scan also at 10 is neither
    // previous nor next.
    var filters = new List<FilterDefinition<Scan>>
    {
      StorageIdFilter(scan.StorageId),
      Builders<Scan>.Filter.Lt(o => o.StartTime, scan.StartTime),
      ScanTypeFilterDefinitions(scanSequenceFilter.TypesFilter),
      ScanStateFilterDefinitions(scanSequenceFilter.StatesFilter)
    };

    // Descending by StartTime, so the first match is the closest earlier scan, which is 8 in the
    // example above.
    var previousScan = await _database.GetOneByFilterSorted(Builders<Scan>.Filter.And(filters),
      FilteredBySortDirection(SortDirectionFilter.Descending),
      "scans", cancellationToken).ConfigureAwait(false);
    return previousScan?.Id;
  }

  private async Task<string> GetNextScanId(Scan scan,
    ScanSequenceFilter scanSequenceFilter, CancellationToken cancellationToken)
  {
    cancellationToken.ThrowIfCancellationRequested();

    // Mirrors GetPreviousScanId with a strictly-later start time; in the same example the only
    // candidate is 12.
    var filters = new List<FilterDefinition<Scan>>
    {
      StorageIdFilter(scan.StorageId),
      Builders<Scan>.Filter.Gt(o => o.StartTime, scan.StartTime),
      ScanTypeFilterDefinitions(scanSequenceFilter.TypesFilter),
      ScanStateFilterDefinitions(scanSequenceFilter.StatesFilter)
    };

    // Ascending order makes the first match the closest later scan.
    var nextScan = await _database.GetOneByFilterSorted(Builders<Scan>.Filter.And(filters),
      FilteredBySortDirection(SortDirectionFilter.Ascending),
      "scans", cancellationToken).ConfigureAwait(false);
    return nextScan?.Id;
  }

  public async Task<ScanStats> GetScanStats(string scanId, CancellationToken cancellationToken = default)
  {
    // A missing scan gives null stats rather than an exception.
    var scan = await GetById(scanId, cancellationToken).ConfigureAwait(false);
    return scan?.ScanStats;
  }

  private static FilterDefinition<Scan> ComposeScansReportFilterDefinition(
    ScansReportFilterDefinition scansReportFilterDefinition)
  {
    // Conditions are collected and then ANDed together. StorageId and Name are skipped when null,
    // empty or whitespace.
    var filters = new List<FilterDefinition<Scan>>();

    if (!string.IsNullOrWhiteSpace(scansReportFilterDefinition.StorageId))
    {
      filters.Add(StorageIdFilter(scansReportFilterDefinition.StorageId));
    }

    if (!string.IsNullOrWhiteSpace(scansReportFilterDefinition.Name))
    {
      filters.Add(NameFilter(scansReportFilterDefinition.Name));
    }

    // Always added, but each one becomes Filter.Empty when its list is null or empty, so the And
    // is never built from an empty list.
    filters.Add(ScanTypeFilterDefinitions(scansReportFilterDefinition.TypesFilter));
    filters.Add(ScanStateFilterDefinitions(scansReportFilterDefinition.StatesFilter));

    // Both date bounds test StopTime and both are exclusive. With StartDate 1 and EndDate 5, scans
    // stopping at 1 or 5 are left out, while one stopping at 3 is kept.
    if (scansReportFilterDefinition.StartDate.HasValue)
    {
      filters.Add(MinDateTimeFilter(scansReportFilterDefinition.StartDate.Value));
    }

    if (scansReportFilterDefinition.EndDate.HasValue)
    {
      filters.Add(MaxDateTimeFilter(scansReportFilterDefinition.EndDate.Value));
    }

    return Builders<Scan>.Filter.And(filters);
  }

  private static SortDefinition<Scan> ComposeScansReportSortDefinition(
    ScansReportSortDefinition scansReportSortDefinition)
  {
    // Only the direction is configurable; the sort key is always StartTime.
    return FilteredBySortDirection(scansReportSortDefinition.SortDirectionFilter);
  }

  private static FilterDefinition<Scan> StorageIdFilter(string storageId)
  {
    return Builders<Scan>.Filter.Eq(e => e.StorageId, storageId);
  }

  private static FilterDefinition<Scan> NameFilter(string name)
  {
    // Escaping makes the name match literally, so "a.b" matches "a.b" but not "axb". The "i"
    // option ignores case. The pattern is unanchored, so "scan" also matches "Weekly Scan 2".
    var regexFilter = new BsonRegularExpression(System.Text.RegularExpressions.Regex.Escape(name), "i");
    return Builders<Scan>.Filter.Regex(o => o.Name, regexFilter);
  }

  private static FilterDefinition<Scan> MinDateTimeFilter(DateTime minDateTime)
  {
    // Strict comparison on StopTime; a scan stopped exactly at minDateTime does not pass.
    return Builders<Scan>.Filter.Gt(e => e.StopTime, minDateTime);
  }

  private static FilterDefinition<Scan> MaxDateTimeFilter(DateTime maxDateTime)
  {
    // Strict upper bound on StopTime; a scan that has not stopped has no value to compare.
    return Builders<Scan>.Filter.Lt(e => e.StopTime, maxDateTime);
  }

  private static FilterDefinition<Scan> FilteredByScanType(ScanType scanType)
  {
    return Builders<Scan>.Filter.Eq(e => e.ScanType, scanType);
  }

  private static FilterDefinition<Scan> DiscoveryStateFilter(DiscoveryState discoveryState)
  {
    return Builders<Scan>.Filter.Eq(e => e.DiscoveryState, discoveryState);
  }

  private static FilterDefinition<Scan> ScanningStateFilter(ScanningState scanningState)
  {
    return Builders<Scan>.Filter.Eq(e => e.ScanningState, scanningState);
  }

  private static FilterDefinition<Scan> ScanTypeFilterDefinitions(IEnumerable<ScanTypeFilter> types)
  {
    // A null list is treated as empty, and empty means no restriction (Filter.Empty). One entry
    // gives a single equality. More entries are ORed, so [Instant, Scheduled] matches either type.
    var typesFilter = types?.ToList() ?? new List<ScanTypeFilter>();
    if (!typesFilter.Any())
    {
      return Builders<Scan>.Filter.Empty;
    }

    if (typesFilter.Count == 1)
    {
      return ScanTypeFilterDefinition(typesFilter.First());
    }

    var filterDefinitions = typesFilter.ConvertAll(ScanTypeFilterDefinition);
    return Builders<Scan>.Filter.Or(filterDefinitions);
  }

  private static FilterDefinition<Scan> ScanStateFilterDefinitions(IEnumerable<ScanStateFilter> states)
  {
    // Same shape as the type helper: null or empty means no restriction, one state gives an
    // equality, several are ORed.
    var statesFilters = states?.ToList() ?? new List<ScanStateFilter>();
    if (!statesFilters.Any())
    {
      return Builders<Scan>.Filter.Empty;
    }

    if (statesFilters.Count == 1)
    {
      return ScanStateFilterDefinition(statesFilters.First());
    }

    var filterDefinitions = statesFilters.ConvertAll(ScanStateFilterDefinition);
    return Builders<Scan>.Filter.Or(filterDefinitions);
  }

  private static FilterDefinition<Scan> ScanStateFilterDefinition(ScanStateFilter scanStateFilter)
  {
    // Maps each filter value to the matching ScanningState. An unmapped value throws while the
    // filter is being built, before any query reaches the database.
    return scanStateFilter switch
    {
      ScanStateFilter.NotStarted => Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.NotStarted),
      ScanStateFilter.Running => Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Running),
      ScanStateFilter.Cancelled => Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Cancelled),
      ScanStateFilter.Failed => Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Failed),
      ScanStateFilter.Completed => Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Completed),
      _ => throw new ArgumentOutOfRangeException(nameof(scanStateFilter), scanStateFilter, null)
    };
  }

  private static FilterDefinition<Scan> ScanTypeFilterDefinition(ScanTypeFilter scanTypeFilter)
  {
    // Maps each filter value to the matching ScanType. An unmapped value throws
    // ArgumentOutOfRangeException, as in the state mapping.
    return scanTypeFilter switch
    {
      ScanTypeFilter.Instant => Builders<Scan>.Filter.Eq(e => e.ScanType, ScanType.Instant),
      ScanTypeFilter.Scheduled => Builders<Scan>.Filter.Eq(e => e.ScanType, ScanType.Scheduled),
      ScanTypeFilter.NewFiles => Builders<Scan>.Filter.Eq(e => e.ScanType, ScanType.NewFiles),
      ScanTypeFilter.ProcessFile => Builders<Scan>.Filter.Eq(e => e.ScanType, ScanType.ProcessFile),
      _ => throw new ArgumentOutOfRangeException(nameof(scanTypeFilter), scanTypeFilter, null)
    };
  }

  private static FilterDefinition<Scan> FinishedScansFilter()
  {
    // "Finished" means Completed, Failed or Cancelled; NotStarted and Running scans fall outside
    // it.
    var finishedScans = new[]
    {
      Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Completed),
      Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Failed),
      Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Cancelled)
    };
    return Builders<Scan>.Filter.Or(finishedScans);
  }

  private static FilterDefinition<Scan> FilterCompletedScans(string storageId)
  {
    // The scan must be Completed and of type Instant or Scheduled; NewFiles and ProcessFile scans
    // never match.
    var filters = new[]
    {
      Builders<Scan>.Filter.Eq(e => e.StorageId, storageId),
      Builders<Scan>.Filter.Eq(e => e.ScanningState, ScanningState.Completed),
      Builders<Scan>.Filter.Or(Builders<Scan>.Filter.Eq(e => e.ScanType, ScanType.Instant),
        Builders<Scan>.Filter.Eq(e => e.ScanType, ScanType.Scheduled))
    };

    return Builders<Scan>.Filter.And(filters);
  }

  private static FilterDefinition<Scan> StorageIdAndScanTypeFilter(string storageId, ScanType scanType)
  {
    // Exact storage id and exact scan type, both required.
    var filters = new[]
    {
      StorageIdFilter(storageId),
      FilteredByScanType(scanType)
    };
    return Builders<Scan>.Filter.And(filters);
  }

  private static FilterDefinition<Scan> FilterFinishedScansByStorage(string storageId)
  {
    // Combines the storage equality with the three-way finished-state Or.
    var filters = new[]
    {
      StorageIdFilter(storageId),
      FinishedScansFilter()
    };
    return Builders<Scan>.Filter.And(filters);
  }

  private static FilterDefinition<Scan> FilterInstantFinishedScans(string storageId)
  {
    // Used by CountFinishedInstantScans; it narrows the finished scans of one storage to the
    // Instant type.
    var filters = new[]
    {
      FilterFinishedScansByStorage(storageId),
      ScanTypeFilterDefinition(ScanTypeFilter.Instant)
    };
    return Builders<Scan>.Filter.And(filters);
  }

  private static FilterDefinition<Scan> FilterScheduledFinishedScans(string storageId)
  {
    // Used by CountFinishedScheduledScans; identical except for the Scheduled type.
    var filters = new[]
    {
      FilterFinishedScansByStorage(storageId),
      ScanTypeFilterDefinition(ScanTypeFilter.Scheduled)
    };
    return Builders<Scan>.Filter.And(filters);
  }

  private static SortDefinition<Scan> GetDescendingByStartTime()
  {
    return Builders<Scan>.Sort.Descending(scan => scan.StartTime);
  }

  private static SortDefinition<Scan> GetAscendingByStartTime()
  {
    return Builders<Scan>.Sort.Ascending(scan => scan.StartTime);
  }

  private static SortDefinition<Scan> FilteredBySortDirection(SortDirectionFilter sortDirectionFilter)
  {
    // Every caller's ordering passes through here, so all sorts in this class key on StartTime. An
    // unknown direction throws instead of falling back to a default.
    return sortDirectionFilter switch
    {
      SortDirectionFilter.Ascending => GetAscendingByStartTime(),
      SortDirectionFilter.Descending => GetDescendingByStartTime(),
      _ => throw new ArgumentOutOfRangeException(nameof(sortDirectionFilter), sortDirectionFilter, null)
    };
  }
}
