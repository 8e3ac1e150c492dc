/*
 * Records scanning-service telemetry through System.Diagnostics.Metrics instruments, which are
 * created lazily from the meter returned by OptelMeter.GetMeter(). Most public methods return at
 * once unless OptelMeter.IsTelemetryEnabled() is true. Counters and histograms are updated
 * directly on each call. Observable gauges are registered once and read shared state at collection
 * time: interlocked longs, lock-guarded doubles and concurrent dictionaries. RecordScannedFile is
 * the busiest path: it raises the totals and the quick-scan count, then recomputes the per-hour
 * throughput values that two gauges report. Every tag set is built by CreateTagList, which passes
 * it through the enricher last.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using Serilog;

namespace jalridex.mdss.optel;

using jalridex.optel;
using System.Collections.Generic;

/// <summary>
/// The primary-constructor arguments are captured into a public init property and a private field.
/// The class serves both metrics interfaces from the same state.
/// </summary>
internal sealed class MetricsService(IOptelMeter optelMeter, IMdssOptelEnricher mdssOptelEnricher) : IMetricsService, IJalridexMetricsService
{
    public IOptelMeter OptelMeter { get; init; } = optelMeter;

    private readonly IMdssOptelEnricher _mdssOptelEnricher = mdssOptelEnricher;

    /// <summary>
    /// Quick-scan threshold, compared with scanDuration using &lt;=. A 500 ms scan counts as quick,
    /// and a 501 ms scan does not.
    /// </summary>
    private const long MinimumScanDuration = 500L;

    /// <summary>
    /// Each instrument stays null until the first call that needs it, and is then created with ??=
    /// so later calls reuse it.
    /// </summary>
    private Counter<int>? ServiceActivityCounter { get; set; }
    private Counter<long>? TotalScannedFiles { get; set; }
    private Counter<int>? ThreatsFound { get; set; }
    private Counter<int>? SensitiveData { get; set; }
    private Counter<int>? ScanDistribution { get; set; }
    private UpDownCounter<int>? ActiveUsersCounter { get; set; }
    /// <summary>
    /// These gauge properties only keep the registration returned by the meter. Their callbacks
    /// supply the values whenever a collection runs.
    /// </summary>
    private ObservableGauge<int>? ScanPoolsData { get; set; }
    private ObservableGauge<int>? TotalUniqueCores { get; set; }
    private ObservableGauge<double>? QuickScansGauge { get; set; }
    private ObservableGauge<double>? DataVolumePerHour { get; set; }
    private ObservableGauge<double>? ScannedFilesPerHour { get; set; }
    private ObservableGauge<double>? TotalDiscoveryDuration { get; set; }
    private UpDownCounter<int>? NumberOfFilesInScanningProcessQueue { get; set; }
    private Counter<int>? FileStatus { get; set; }

    private Histogram<double>? ScanDurationHistogram { get; set; }

    private Histogram<double>? ProcessDurationHistogram { get; set; }
    
    private Histogram<double>? DiscoveryQueueTimeHistogram { get; set; }
    
    private Histogram<double>? FileSizeHistogram { get; set; }

    #region distribution and load balacing - ScanEngine / ScanPool / ScanPool Instances (EndpointUrl)
    
    /// <summary>
    /// Local mirror of the active_users UpDownCounter, so that SetActiveUsers can turn an absolute
    /// count into a delta.
    /// </summary>
    private long _activeUsersCount = 0;
    private long GetSafeActiveUsersCount() => Interlocked.Read(ref _activeUsersCount);
    private void SetSafeActiveUsersCount(long value) => Interlocked.Exchange(ref _activeUsersCount, value);
    private void IncrementSafeActiveUsersCount() => Interlocked.Increment(ref _activeUsersCount);
    private void DecrementSafeActiveUsersCount() => Interlocked.Decrement(ref _activeUsersCount);
    
    /// <summary>
    /// Count of every recorded file, whether or not it had a duration or size. It is the
    /// denominator of the quick-scan ratio and the numerator of files per hour.
    /// </summary>
    private long _totalScannedFilesCount = 0;
    private long GetSafeTotalScannedFilesCount() => Interlocked.Read(ref _totalScannedFilesCount);
    private void IncrementSafeTotalScannedFilesCount() => Interlocked.Increment(ref _totalScannedFilesCount);
    
    /// <summary>
    /// Files whose scan duration was at most MinimumScanDuration. Files recorded without a scan
    /// duration are never counted here.
    /// </summary>
    private long _quickScansCount = 0;
    private long GetSafeQuickScansCount() => Interlocked.Read(ref _quickScansCount);
    private void IncrementSafeQuickScansCount() => Interlocked.Increment(ref _quickScansCount);
    
    /// <summary>
    /// Written by UpdateDataVolumeThroughput and read by the data_volume_per_hour gauge callback,
    /// always under its own lock object.
    /// </summary>
    private double _currentDataVolumePerHourThroughput = 0;
    private readonly object _currentDataVolumePerHourThroughputLock = new();
    private double GetSafeCurrentDataVolumePerHourThroughput() { lock (_currentDataVolumePerHourThroughputLock) { return _currentDataVolumePerHourThroughput; } }
    
    private void SetSafeCurrentDataVolumePerHourThroughput(double value) { lock (_currentDataVolumePerHourThroughputLock) { _currentDataVolumePerHourThroughput = value; } }
    /// <summary>
    /// Written by UpdateScannedFilesThroughput and read by the scanned_files_per_hour gauge
    /// callback.
    /// </summary>
    private double _currentScannedFilesPerHourThroughput = 0;
    private readonly object _currentScannedFilesPerHourThroughputLock = new();
    private double GetSafeCurrentScannedFilesPerHourThroughput() { lock (_currentScannedFilesPerHourThroughputLock) { return _currentScannedFilesPerHourThroughput; } }
    
    private void SetSafeCurrentScannedFilesPerHourThroughput(double value) { lock (_currentScannedFilesPerHourThroughputLock) { _currentScannedFilesPerHourThroughput = value; } }
    
    /// <summary>
    /// Running sum of file sizes passed to HandleFileSizeMetrics. It is divided by elapsed whole
    /// hours to get data volume per hour.
    /// </summary>
    private double _totalBytesScannedCount = 0;
    private readonly object _totalBytesScannedCountLock = new();
    private double GetSafeTotalBytesScannedCount() { lock (_totalBytesScannedCountLock) { return _totalBytesScannedCount; } }
    private void AddSafeTotalBytesScannedCount(double value) { lock (_totalBytesScannedCountLock) { _totalBytesScannedCount += value; } }

    /// <summary>
    /// Construction time of this instance in UTC. Both per-hour throughputs measure from this
    /// point.
    /// </summary>
    private readonly DateTime _projectStartTime = DateTime.UtcNow;
    /// <summary>
    /// Maps a scan pool id to its count of distinct instance URLs and that pool's attributes.
    /// Entries with a zero count are removed by CollectScanPoolMetrics after being reported once.
    /// </summary>
    private readonly ConcurrentDictionary<string, (int Value, Dictionary<string, object>? Attributes)> _scanPoolMetrics = new();
    /// <summary>
    /// Used as a set of instance URLs seen across all pools; the byte value is ignored. Nothing
    /// removes entries, so the unique-instance count only grows.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _uniqueCoreIds = new();
    /// <summary>
    /// One retry counter per discovery prefix key, created on first use by RecordDiscoveryRetry.
    /// </summary>
    private readonly ConcurrentDictionary<string, Counter<int>> _discoveryRetriesCounters = new();

    /// <summary>
    /// The current scan id and the earliest and latest discovery start times define the span that
    /// total_discovery_duration reports. They are reset whenever a different scan id arrives.
    /// </summary>
    private string? _currentScanId = null;
    private readonly object _currentScanIdLock = new();
    private string? GetSafeCurrentScanId() { lock (_currentScanIdLock) { return _currentScanId; } }
    private void SetSafeCurrentScanId(string? value) { lock (_currentScanIdLock) { _currentScanId = value; } }
    
    private DateTime? _earliestDiscovery = null;
    private readonly object _earliestDiscoveryLock = new();
    private DateTime? GetSafeEarliestDiscovery() { lock (_earliestDiscoveryLock) { return _earliestDiscovery; } }
    private void SetSafeEarliestDiscovery(DateTime? value) { lock (_earliestDiscoveryLock) { _earliestDiscovery = value; } }
    
    private DateTime? _latestDiscovery = null;
    private readonly object _latestDiscoveryLock = new();
    private DateTime? GetSafeLatestDiscovery() { lock (_latestDiscoveryLock) { return _latestDiscovery; } }
    private void SetSafeLatestDiscovery(DateTime? value) { lock (_latestDiscoveryLock) { _latestDiscovery = value; } }

    /// <summary>
    /// Makes the compare-reset-update sequence in RecordDiscoveryDuration run as one step among
    /// concurrent callers.
    /// </summary>
    private readonly object _recordDiscoveryDurationLock = new();
    
    private readonly object _updateDataVolumeThroughputLock = new();
    
    private readonly object _updateScannedFilesThroughput = new();

    /// <summary>
    /// Runs any metrics call and logs an exception through Serilog instead of rethrowing it, so
    /// callers are not interrupted by a failed recording.
    /// </summary>
    public void Record(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error recording metrics");
        }
    }

    #endregion

    #region Counters
    
    /// <summary>
    /// Adds 1 to activity_counter, tagged with the service name after any caller attributes.
    /// </summary>
    public void RecordService(
        string serviceName,
        Dictionary<string, object>? attributes = null
    )
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        ServiceActivityCounter ??= OptelMeter.GetMeter().CreateCounter<int>("activity_counter", "requests", "Number of requests for a service");

        var tagList = CreateTagList(attributes, ("service", serviceName));

        ServiceActivityCounter.Add(1, tagList);
    }
    
    #endregion
    
    #region Scanned files

    /// <summary>
    /// Counts the file first, then records whichever optional measures are present. The throughputs
    /// are recomputed last so they include this file and its size. Example: a file with a null
    /// scanDuration raises the total but not the quick count, which lowers the quick ratio.
    /// </summary>
    public void RecordScannedFile(
        double? scanDuration, double? processDuration, string fileExtension, double? fileSize, string storageName, string storageType,
        Dictionary<string, object>? attributes = null
    )
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        // Despite its name, this adds 1 to scanned_files_counter on every call, tagged with
        // extension, storage name and storage type.
        InitializeTotalScannedFiles(fileExtension, storageName, storageType, attributes);

        // Only the first call registers the gauge, and it keeps the tags of that call.
        InitializeQuickScansGauge();

        if (scanDuration.HasValue)
        {
            HandleFileScanDurationMetrics(scanDuration.Value);
        }

        if (processDuration.HasValue)
        {
            HandleProcessDurationMetrics(processDuration.Value);
        }

        if (fileSize.HasValue)
        {
            HandleFileSizeMetrics(fileSize.Value);
        }

        UpdateScannedFilesThroughput();
        UpdateDataVolumeThroughput();
    }

    /// <summary>
    /// Adds 1 to the push counter and to the local total that the ratio and throughput calculations
    /// read.
    /// </summary>
    private void InitializeTotalScannedFiles(string fileExtension, string storageName, string storageType, Dictionary<string, object>? attributes = null)
    {
        TotalScannedFiles ??= OptelMeter.GetMeter().CreateCounter<long>("scanned_files_counter", "files", "Number of scanned files");
        
        var tagList = CreateTagList(attributes, ("file_extension", fileExtension), ("storage_name", storageName), ("storage_type", storageType));

        TotalScannedFiles.Add(1, tagList);
        
        IncrementSafeTotalScannedFilesCount();
    }

    /// <summary>
    /// The gauge callback closes over the tagList built on the registering call and reads the ratio
    /// fresh at each collection.
    /// </summary>
    private void InitializeQuickScansGauge(Dictionary<string, object>? attributes = null)
    {
        var tagList = CreateTagList(attributes);

        QuickScansGauge ??= OptelMeter.GetMeter().CreateObservableGauge("quick_scans", () =>
            new Measurement<double>(GetQuickScanRatio(), tagList), "percentage", "Ratio of files scanned in under 0.5 seconds");
    }

    /// <summary>
    /// Records the duration in the scan_duration histogram. A value of at most 500 also counts the
    /// file as a quick scan.
    /// </summary>
    private void HandleFileScanDurationMetrics(double totalTime, Dictionary<string, object>? attributes = null)
    {
        ScanDurationHistogram ??= OptelMeter.GetMeter().CreateHistogram<double>("scan_duration", "ms", "Histogram of scan duration per file");
        
        var tagList = CreateTagList(attributes);

        ScanDurationHistogram.Record(totalTime, tagList);

        if (totalTime <= MinimumScanDuration)
        {
            IncrementSafeQuickScansCount();
        }
    }

    /// <summary>
    /// Registers the data_volume_per_hour gauge when the first file with a size arrives. It then
    /// records the size in the histogram and adds it to the byte total.
    /// </summary>
    private void HandleFileSizeMetrics(double fileSize, Dictionary<string, object>? attributes = null)
    {
        var tagList = CreateTagList(attributes);

        DataVolumePerHour ??= OptelMeter.GetMeter().CreateObservableGauge("data_volume_per_hour", () =>
            new Measurement<double>(GetSafeCurrentDataVolumePerHourThroughput(), tagList), "bytes", "Data volume per hour");

        FileSizeHistogram ??= OptelMeter.GetMeter().CreateHistogram<double>("file_size", "b", "Histogram for file size");

        FileSizeHistogram.Record(fileSize, tagList);

        AddSafeTotalBytesScannedCount(fileSize);
    }

    /// <summary>
    /// Registers scanned_files_per_hour only when the first process duration arrives. The value it
    /// reads is updated for every file regardless.
    /// </summary>
    private void HandleProcessDurationMetrics(double processDuration, Dictionary<string, object>? attributes = null)
    {
        var tagList = CreateTagList(attributes);

        ScannedFilesPerHour ??= OptelMeter.GetMeter().CreateObservableGauge("scanned_files_per_hour", () =>
            new Measurement<double>(GetSafeCurrentScannedFilesPerHourThroughput(), tagList), "files", "Scanned files per hour");

        ProcessDurationHistogram ??= OptelMeter.GetMeter().CreateHistogram<double>("process_duration", "ms", "Histogram of process duration");

        ProcessDurationHistogram.Record(processDuration, tagList);
    }

    /// <summary>
    /// Adds 1 to threats_found per call, tagged with engine and threat name.
    /// </summary>
    public void RecordThreatsFound(
        string threatName, string engineName,
        Dictionary<string, object>? attributes = null
    )
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        ThreatsFound ??= OptelMeter.GetMeter().CreateCounter<int>("threats_found", "threats", "Number of threats found by an engine");

        var tagList = CreateTagList(attributes, ("engine_name", engineName), ("threat_name", threatName));

        ThreatsFound.Add(1, tagList);
    }

    /// <summary>
    /// Adds the given hit count as-is to dlp_hits. A null or empty dataType records nothing.
    /// </summary>
    public void RecordSensitiveData(int hits, string dataType, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        if (string.IsNullOrEmpty(dataType))
        {
            return;
        }

        SensitiveData ??= OptelMeter.GetMeter().CreateCounter<int>("dlp_hits", "hits", "Number of sensitive data hits found");

        var tagList = CreateTagList(attributes, ("dlp_type", dataType));

        SensitiveData.Add(hits, tagList);
    }
    #endregion
    
    #region distribution and load balacing

    /// <summary>
    /// Stores the number of distinct instance URLs for a pool. A null or empty pool id records
    /// nothing. Example: pool "p" with ["a","a","b"] stores 2. An empty list stores (0, null),
    /// dropping the attributes, so the pool is reported as 0 once and then removed.
    /// </summary>
    public void RecordScanPoolsData(string scanPoolId, IEnumerable<string> scanInstanceUrls, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        // Built before the pool id check, but it is only used by the unique-instance gauge
        // callback on the call that registers it.
        var tagList = CreateTagList(attributes);
        
        if (string.IsNullOrEmpty(scanPoolId))
            return;

        // Both gauges are registered on the first valid call. CollectScanPoolMetrics yields one
        // measurement per stored pool.
        ScanPoolsData ??= OptelMeter.GetMeter().CreateObservableGauge("scan_instances", CollectScanPoolMetrics,
            "cores", "Number of scan instance in a ScanPool"); // Registered only once
        TotalUniqueCores ??= OptelMeter.GetMeter().CreateObservableGauge("unique_scan_instance", () =>
        {
            return new[] { new Measurement<int>(_uniqueCoreIds.Count, tagList) };
        }, "cores", "Total number of unique scan instance across all ScanPools"); // Registered only once

        // Distinct uses default string equality, so URLs differing only in case count separately.
        // The following Where(...).ToList() runs TryAdd for each URL only for its side effect,
        // adding each URL to the global set once.
        var uniqueScanInstanceUrls = scanInstanceUrls.Distinct().ToList();
        
        var coreCount = uniqueScanInstanceUrls.Count;

        if (coreCount == 0)
        {
            _scanPoolMetrics[scanPoolId] = (0, null);
        }
        else
        {
            _scanPoolMetrics[scanPoolId] = (coreCount, attributes);
        }

        // Track unique cores
        uniqueScanInstanceUrls
            .Where(instanceUrl => _uniqueCoreIds.TryAdd(instanceUrl, 0))
            .ToList(); // Store all unique cores
    }


    /// <summary>
    /// Null or empty instance lists and a null pool id are ignored, but an empty pool id is not.
    /// Each list entry, duplicates included, adds one scan, and the telemetry check happens inside
    /// RecordScanDistribution.
    /// </summary>
    public void RecordScanDistributionMetrics(IList<string> scanInstances, string scanPoolId, Dictionary<string, object>? attributes = null)
    {
        if (scanInstances == null || scanInstances.Count == 0 || scanPoolId == null)
        {
            return;
        }

        foreach (var instance in scanInstances)
        {
            RecordScanDistribution(scanPoolId, instance, attributes);
        }
    }

    /// <summary>
    /// Adds 1 to scan_distribution. Null pool or instance ids are passed through as tag values.
    /// </summary>
    public void RecordScanDistribution(string? scanPoolId, string? scanInstanceId, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        ScanDistribution ??= OptelMeter.GetMeter().CreateCounter<int>("scan_distribution", "scans", "Distribution of scans across scan pools and instances");

        var tagList = CreateTagList(attributes, ("scan_pool_id", scanPoolId), ("scan_instance_id", scanInstanceId));

        ScanDistribution.Add(1, tagList);
    }

    /// <summary>
    /// The counter key comes from the DiscoveryPrefix attribute's ToString(), or "Unknown" when it
    /// is absent, null or its ToString() is null. Example: prefix "s3" uses discovery_retries_s3.
    /// The DiscoveryPrefix attribute also stays among the tags.
    /// </summary>
    public void RecordDiscoveryRetry(string scanId, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        var retryKey = attributes?.TryGetValue("DiscoveryPrefix", out var discoveryPrefix) == true && discoveryPrefix != null
            ? discoveryPrefix.ToString() ?? "Unknown"
            : "Unknown";

        var counter = _discoveryRetriesCounters.GetOrAdd(retryKey, key =>
            OptelMeter.GetMeter().CreateCounter<int>(
                $"discovery_retries_{key}",
                "retries",
                $"Number of discovery retries for {key}"
            ));

        var tagList = CreateTagList(attributes, ("scan_id", scanId));

        counter.Add(1, tagList);
    }

    /// <summary>
    /// Invoked lazily by the metrics listener during collection. It iterates a ToArray snapshot so
    /// concurrent writes do not disturb the loop.
    /// </summary>
    private IEnumerable<Measurement<int>> CollectScanPoolMetrics()
    {
        // Create a defensive copy of current metrics
        foreach (var kvp in _scanPoolMetrics.ToArray())
        {
            var scanPoolId = kvp.Key;
            var coreCount = kvp.Value.Value;
            var attributes = kvp.Value.Attributes;

            var tagList = CreateTagList(attributes, ("scan_pool_id", scanPoolId));

            // A zero-count pool is removed while it is being reported. It reappears only when
            // RecordScanPoolsData stores it again.
            if (coreCount == 0)
            {
                _scanPoolMetrics.TryRemove(scanPoolId, out _);
            }

            yield return new Measurement<int>(coreCount, tagList);
        }
    }

    #endregion

    #region QuickScansGauge

    /// <summary>
    /// Returns a fraction from 0 to 1, or 0 before any file is recorded. Example: 3 quick scans out
    /// of 4 files gives 0.75.
    /// </summary>
    private double GetQuickScanRatio()
    {
        // Calculate the ratio of quick scans to total scans
        if (GetSafeTotalScannedFilesCount() == 0)
        {
            return 0; // Avoid division by zero
        }
        return (double)GetSafeQuickScansCount() / GetSafeTotalScannedFilesCount();
    }
    
    #endregion

    #region Gauges

    /// <summary>
    /// Raises the local mirror and the active_users UpDownCounter by 1.
    /// </summary>
    public void UserBecameActive(Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        IncrementSafeActiveUsersCount();

        ActiveUsersCounter ??= OptelMeter.GetMeter().CreateUpDownCounter<int>("active_users", "users", "Number of currently active users");

        var tagList = CreateTagList(attributes);

        ActiveUsersCounter.Add(1, tagList);
    }

    /// <summary>
    /// Lowers both by 1, with no floor at zero.
    /// </summary>
    public void UserBecameInactive(Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        DecrementSafeActiveUsersCount();

        ActiveUsersCounter ??= OptelMeter.GetMeter().CreateUpDownCounter<int>("active_users", "users", "Number of currently active users");

        var tagList = CreateTagList(attributes);
        
        ActiveUsersCounter.Add(-1, tagList);
    }

    /// <summary>
    /// Adds the difference between the requested count and the mirror, so the counter's running sum
    /// becomes count. Example: mirror 5 and count 8 add 3 and set the mirror to 8. The difference
    /// is cast to int.
    /// </summary>
    public void SetActiveUsers(long count, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        ActiveUsersCounter ??= OptelMeter.GetMeter().CreateUpDownCounter<int>("active_users", "users", "Number of currently active users");
        
        var countDifference = (int)(count - GetSafeActiveUsersCount());
        var tagList = CreateTagList(attributes);
        
        ActiveUsersCounter.Add(countDifference, tagList);

        SetSafeActiveUsersCount(count);
    }

    /// <summary>
    /// Keeps the minimum and maximum discoveryStarted seen for the current scan id, so the gauge
    /// reports the spread of start times and not end times. Example: starts at 10:00:00 and
    /// 10:00:05 for the same scan give 5000 ms. A new scan id clears both bounds first.
    /// </summary>
    public void RecordDiscoveryDuration(DateTime discoveryStarted, string scanId, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        var tagList = CreateTagList(attributes);

        lock (_recordDiscoveryDurationLock)
        {
            // Reset state if new scanId is detected
            if (GetSafeCurrentScanId() != scanId)
            {
                SetSafeCurrentScanId(scanId);
                SetSafeEarliestDiscovery(null);
                SetSafeLatestDiscovery(null);
            }
            // Update earliest and latest discovery times
            if (GetSafeEarliestDiscovery() == null || discoveryStarted < GetSafeEarliestDiscovery()) 
            {
                SetSafeEarliestDiscovery(discoveryStarted);
            }
            if (GetSafeLatestDiscovery() == null || discoveryStarted > GetSafeLatestDiscovery()) 
            {
                SetSafeLatestDiscovery(discoveryStarted);
            }

            // Registered once, inside the lock. The callback keeps the tags of the registering
            // call.
            TotalDiscoveryDuration ??= OptelMeter.GetMeter().CreateObservableGauge("total_discovery_duration", () =>
                new Measurement<double>(GetDiscoveryDuration(), tagList), "ms", "Total duration of the discovery process");
        }
    }

    /// <summary>
    /// Returns 0 until both bounds exist. It also returns 0 after a single call, because then
    /// earliest equals latest.
    /// </summary>
    private double GetDiscoveryDuration()
    {
        var latest = GetSafeLatestDiscovery();
        var earliest = GetSafeEarliestDiscovery();
        return latest.HasValue && earliest.HasValue
            ? (latest.Value - earliest.Value).TotalMilliseconds
            : 0;
    }

    /// <summary>
    /// Elapsed hours are truncated to an int. During the first hour the throughput is the raw byte
    /// total, which also avoids dividing by zero. Example: 90 minutes divide by 1, and 150 minutes
    /// divide by 2.
    /// </summary>
    private void UpdateDataVolumeThroughput()
    {
        lock (_updateDataVolumeThroughputLock)
        {
            var projectElapsedTimeInHours = (int)(DateTime.UtcNow - _projectStartTime).TotalHours;
            if (projectElapsedTimeInHours == 0)
            {
                SetSafeCurrentDataVolumePerHourThroughput(GetSafeTotalBytesScannedCount());
                return;
            }

            SetSafeCurrentDataVolumePerHourThroughput(GetSafeTotalBytesScannedCount() / projectElapsedTimeInHours);
        }
    }

    /// <summary>
    /// Same whole-hour truncation as the data volume throughput. Example: 300 files after 2.5 hours
    /// give 150 files per hour.
    /// </summary>
    private void UpdateScannedFilesThroughput()
    {
        lock (_updateScannedFilesThroughput)
        {
            var projectElapsedTimeInHours = (int)(DateTime.UtcNow - _projectStartTime).TotalHours;
            if (projectElapsedTimeInHours == 0)
            {
                SetSafeCurrentScannedFilesPerHourThroughput(GetSafeTotalScannedFilesCount());
                return;
            }

            SetSafeCurrentScannedFilesPerHourThroughput((double)GetSafeTotalScannedFilesCount() / projectElapsedTimeInHours);
        }
    }

    #endregion

    #region Histograms

    /// <summary>
    /// This method and FileRemovedFromScanningProcessQueue share one property, so the instrument's
    /// name comes from whichever of them runs first. Both then adjust the same instrument.
    /// </summary>
    public void FileAddedInScanningProcessQueue(Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        NumberOfFilesInScanningProcessQueue ??= OptelMeter.GetMeter().CreateUpDownCounter<int>("scanning_process_queue_positive", "files", "Number of files in scanning process queue");

        var tagList = CreateTagList(attributes);

        NumberOfFilesInScanningProcessQueue.Add(1, tagList);
    }

    /// <summary>
    /// The queue time is DateTime.UtcNow minus discoveryStarted, so discoveryStarted must be UTC
    /// for the value to be the real wait. It is recorded before the queue count is lowered.
    /// </summary>
    public void FileRemovedFromScanningProcessQueue(DateTime discoveryStarted, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        NumberOfFilesInScanningProcessQueue ??= OptelMeter.GetMeter().CreateUpDownCounter<int>("scanning_process_queue_negative", "files", "Number of files in scanning process queue");

        var tagList = CreateTagList(attributes);

        DiscoveryQueueTimeHistogram ??= OptelMeter.GetMeter().CreateHistogram<double>("discovery_queue_time", "ms", "Histogram of discovery queue time");

        var totalTime = (DateTime.UtcNow - discoveryStarted).TotalMilliseconds;

        DiscoveryQueueTimeHistogram.Record(totalTime, tagList);

        NumberOfFilesInScanningProcessQueue.Add(-1, tagList);
    }
    #endregion

    #region Status

    /// <summary>
    /// The blocking_reason tag is added only when scanResult is "blocked", ignoring case. A null or
    /// empty reason becomes "Unknown". It is appended after enrichment.
    /// </summary>
    public void FileScanStatus(string scanResult, string? blockingReason, Dictionary<string, object>? attributes = null)
    {
        if (!OptelMeter.IsTelemetryEnabled())
        {
            return;
        }
        FileStatus ??= OptelMeter.GetMeter().CreateCounter<int>("scanned_files_status", "files", "Result of file scan with status and reason of blocking");

        var tagList = CreateTagList(attributes, ("scan_result", scanResult));

        // Add blocking_reason only if result is "blocked"
        if (scanResult.Equals("blocked", StringComparison.OrdinalIgnoreCase))
        {
            tagList.Add("blocking_reason", string.IsNullOrEmpty(blockingReason) ? "Unknown" : blockingReason);
        }

        FileStatus.Add(1, tagList);
    }
    #endregion

    #region Utils
    
    /// <summary>
    /// Adds caller attributes first, then the fixed tags in argument order, then lets the enricher
    /// change the result. A null or empty dictionary contributes nothing.
    /// </summary>
    private TagList CreateTagList(Dictionary<string, object>? attributes = null,
        params (string, object)[] tags)
    {
        TagList tagList = new TagList();
        // Add each key-value pair from the dictionary to the TagList
        if (attributes != null && attributes.Count > 0)
        {
            foreach (var (tagName, tagValue) in attributes)
            {
                tagList.Add(tagName, tagValue);
            }
        }

        foreach (var (tagName, tagValue) in tags)
        {
            tagList.Add(tagName, tagValue);
        }


        // TagList is a struct, so it is passed by ref for the enricher's changes to reach the
        // returned value.
        _mdssOptelEnricher.Enrich(ref tagList);

        return tagList;
    }
    #endregion
}
