/*
 * Spreads scan requests across the scan instances of one pool in round-robin order and tracks
 * which instances are temporarily unavailable. The start position comes from a counter kept in a
 * cache hash under the pool's id. Unavailability is a cache key per instance with an absolute
 * expiry. The instance list is sorted by id and swapped as a whole reference under a lock. Every
 * reader copies that reference under the lock and then works on its snapshot, so a reload during a
 * walk does not change the list being walked.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.optel;
using jalridex.optel;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for logs files")]
internal sealed partial class ScanPoolLoadBalancer: IScanPoolLoadBalancer
{
    /// <summary>
    /// Hash field under the pool's cache key, "ScanPool:{id}", that stores the shared round-robin
    /// counter.
    /// </summary>
    private const string CounterField = "RoundRobinCounter";
    /// <summary>
    /// Scale factor that turns the healthy fraction into a whole-number percentage in
    /// AreScanInstancesAboveHealthThreshold.
    /// </summary>
    private const int MaxPercent = 100;

    private readonly ScanPoolDto _scanPool;
    /// <summary>
    /// Assigned from the constructor through InitializeScanInstancesList. It is only ever replaced
    /// with a new list, never changed in place, which lets readers use a snapshot without holding
    /// the lock.
    /// </summary>
    private IList<ScanInstanceDto> _scanInstances = null!;
    /// <summary>
    /// Guards only the reference swap and the reference reads, never the awaited cache calls.
    /// </summary>
    private readonly Lock _listLock = new();
    private readonly ICacheHashService _cacheHashService;
    private readonly ITraceService _traceService;
    private readonly ILogger<ScanPoolLoadBalancer> _logger;
    
    public ScanPoolLoadBalancer(
        IEnumerable<ScanInstanceDto> scanInstances, 
        ScanPoolDto scanPool, 
        ICacheHashService cacheHashService,
        ITraceService traceService,
        ILogger<ScanPoolLoadBalancer> logger)
    {
        _scanPool = scanPool ?? throw new ArgumentNullException(nameof(scanPool));
        _cacheHashService = cacheHashService ?? throw new ArgumentNullException(nameof(cacheHashService));
        _traceService = traceService;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(scanInstances, nameof(scanInstances));
        
        // Uses the synchronous initializer because a constructor cannot await. For the same
        // reason, the startup log counts every instance without checking which are unavailable.
        InitializeScanInstancesList(scanInstances);
    }

    /// <summary>
    /// Returns the first instance, starting at the round-robin position, that has no unavailability
    /// key. Health is not checked here. Throws ScanPoolEmptyException for an empty pool and
    /// NoScanInstancesAvailableException when every instance is marked unavailable.
    /// </summary>
    public async Task<ScanInstanceDto> GetNextAvailableScanInstance(string objectId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("GetNextAvailableScanInstance");
        
        IList<ScanInstanceDto> instances;
        using (_listLock.EnterScope())
        {
            instances = _scanInstances;
        }
        
        if (instances.Count == 0)
        {
            throw new ScanPoolEmptyException(
                $"Cannot retrieve the next Scan Instance because the Scan Pool named {_scanPool.Name} " +
                $"with ID {_scanPool.Id} is empty");
        }

        // Increment the round-robin start position once per request.
        var poolTitle = $"ScanPool:{_scanPool.Id}";
        // The counter is incremented exactly once per request, however many instances the walk
        // skips. Its expiry slides, so it stays in the cache while the pool keeps being used.
        var startCounter = await _cacheHashService.HashIncrement(
            poolTitle,
            CounterField,
            1,
            new CacheOptions { ExpirationType = ExpirationType.Slide },
            cancellationToken);

        // A missing counter value is treated as an error rather than defaulting to position zero.
        if (!startCounter.HasValue)
        {
            throw new InvalidOperationException($"Failed to increment round-robin counter for pool {_scanPool.Id}");
        }

        // Example: a counter of 7 with 3 instances gives a start index of 1. Because the list is
        // sorted by id, every load balancer holding the same list maps a given counter value to
        // the same instance.
        var startIndex = (int)(startCounter.Value % instances.Count);

        // Linear walk from startIndex to handle sparse availability
        for (var offset = 0; offset < instances.Count; offset++)
        {
            // The modulo wraps the walk around the end of the list. With a start of 1 and 3
            // instances, the walk visits indices 1, 2, 0, each exactly once.
            var idx = (startIndex + offset) % instances.Count;
            var candidate = instances[idx];

            if (!await IsUnavailable(candidate.Id, cancellationToken))
            {
                LogNextScanInstanceReturned(_scanPool.Id, candidate.Url, objectId);
                return candidate;
            }
        }

        throw new NoScanInstancesAvailableException(
            $"No available scan instances in pool {_scanPool.Name} (ID: {_scanPool.Id}) after checking all instances");
    }

    /// <summary>
    /// Works like GetNextAvailableScanInstance but also calls the supplied health check on each
    /// available candidate. It returns the first one whose check reports Success.
    /// </summary>
    public async Task<ScanInstanceDto> GetNextHealthyScanInstance(string objectId,
        Func<ScanInstanceDto, CancellationToken, Task<GetScanInstanceHealthStatusQueryPipelineResponse>> healthCheckFunc, 
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("GetNextAvailableScanInstance");
        
        IList<ScanInstanceDto> instances;
        using (_listLock.EnterScope())
        {
            instances = _scanInstances;
        }
        
        if (instances.Count == 0)
        {
            throw new ScanPoolEmptyException(
                $"Cannot retrieve the next Scan Instance because the Scan Pool named {_scanPool.Name} " +
                $"with ID {_scanPool.Id} is empty");
        }

        // Increment the round-robin start position once per request.
        var poolTitle = $"ScanPool:{_scanPool.Id}";
        var startCounter = await _cacheHashService.HashIncrement(
            poolTitle,
            CounterField,
            1,
            new CacheOptions { ExpirationType = ExpirationType.Slide },
            cancellationToken);

        if (!startCounter.HasValue)
        {
            throw new InvalidOperationException($"Failed to increment round-robin counter for pool {_scanPool.Id}");
        }

        var startIndex = (int)(startCounter.Value % instances.Count);
        var checkedInstances = 0;
        // Counts only NotFound health responses. Other non-success results and skipped unavailable
        // instances are not counted here.
        var healthNotFoundCount = 0;

        // Linear walk from startIndex to handle sparse availability
        for (var offset = 0; offset < instances.Count; offset++)
        {
            var idx = (startIndex + offset) % instances.Count;
            var candidate = instances[idx];
            
            // Counted before the unavailability check, so skipped instances are included in
            // checkedInstances.
            checkedInstances++;
            
            if (await IsUnavailable(candidate.Id, cancellationToken))
            {
                LogScanInstanceMarkedUnavailable(candidate.Url, candidate.Id);
                continue;
            }
            
            // The health check runs only for candidates that are not marked unavailable.
            var response = await healthCheckFunc(candidate, cancellationToken);
            if (response.Result == HandlerResponse.ResultType.Success)
            {
                LogNextScanInstanceReturned(_scanPool.Id, candidate.Url, objectId);
                return candidate;
            }
            
            if (response.Result == HandlerResponse.ResultType.NotFound)
            {
                healthNotFoundCount++;
            }
            
            LogScanInstanceUnhealthy(candidate.Url, candidate.Id, checkedInstances, instances.Count);
        }

        // Check if all instances had missing health info
        if (healthNotFoundCount > 0 && healthNotFoundCount == checkedInstances)
        {
            // This is thrown only when every visited instance was available and reported NotFound.
            // Example: 3 instances all answering NotFound raise this exception, while 1
            // unavailable plus 2 NotFound gives 2 ≠ 3 and falls through to the exception below.
            throw new NoScanInstanceHealthInformationException(
                $"Health status not found for any scan instance in pool {_scanPool.Name} (ID: {_scanPool.Id}) after checking {checkedInstances} instances");
        }
        
        throw new NoScanInstancesAvailableException(
            $"No healthy scan instances available in pool {_scanPool.Name} (ID: {_scanPool.Id}) after checking {checkedInstances} instances");
    }
    
    /// <summary>
    /// Sorts by id with ordinal comparison so the order, and therefore the round-robin mapping,
    /// does not depend on the order of the input or on culture.
    /// </summary>
    public void InitializeScanInstancesList(IEnumerable<ScanInstanceDto> scanInstances)
    {
        // The sorted list is built before taking the lock, so the lock is held only for the
        // reference swap.
        var ordered = scanInstances
            .OrderBy(si => si.Id, StringComparer.Ordinal)
            .ToList();
        using (_listLock.EnterScope())
        {
            _scanInstances = ordered;
        }
        
        LogScanInstancesList(ordered.Count, _scanPool.Id, _scanPool.Name);
    }

    /// <summary>
    /// Replaces the list the same way as InitializeScanInstancesList, but logs the count of
    /// instances that are not currently marked unavailable. That needs one cache lookup per
    /// instance.
    /// </summary>
    public async Task LoadScanInstancesList(IEnumerable<ScanInstanceDto> scanInstances, CancellationToken cancellationToken = default)
    {
        var newList = scanInstances
            .OrderBy(si => si.Id, StringComparer.Ordinal)
            .ToList();
        
        using (_listLock.EnterScope())
        {
            _scanInstances = newList;
        }
        
        var unavailableScanInstancesCount = await GetUnavailableScanInstancesCount(cancellationToken);
        LogScanInstancesList(newList.Count - unavailableScanInstancesCount, _scanPool.Id, _scanPool.Name);
    }

    public async Task MakeScanInstanceUnavailable(string scanInstanceId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // Only the key's existence matters, because IsUnavailable checks for the key and never
        // reads the stored value. The absolute expiry makes the instance available again once
        // ScanInstanceUnavailableTime has passed, and calling again before then sets a fresh
        // expiry.
        await _cacheHashService.Set(
            $"MDSS-Cache-Scan-Instance-Unavailable.{scanInstanceId}",
            string.Empty, 
            new CacheOptions
            {
                ExpirationTimeSpan = EnvironmentVariable.ScanInstanceUnavailableTime,
                ExpirationType = ExpirationType.Absolute
            }, cancellationToken);
        
        LogScanInstanceUnavailable(scanInstanceId);
    }

    /// <summary>
    /// For an empty pool both counts are 0, so this returns true.
    /// </summary>
    public async Task<bool> AllScanInstancesAreUnavailable(CancellationToken cancellationToken = default)
    {
        IList<ScanInstanceDto> instances;
        using (_listLock.EnterScope())
        {
            instances = _scanInstances;
        }
        
        var totalInstances = instances.Count;
        var unavailableScanInstancesCount = await GetUnavailableScanInstancesCount(cancellationToken);
        
        return totalInstances == unavailableScanInstancesCount;
    }

    /// <summary>
    /// Returns false for an empty pool. Unavailable instances are skipped but still count in the
    /// denominator, so they pull the percentage down.
    /// </summary>
    public async Task<bool> AreScanInstancesAboveHealthThreshold(Func<ScanInstanceDto, CancellationToken, Task<GetScanInstanceHealthStatusQueryPipelineResponse>> healthCheckFunc, int healthyPercentThreshold, CancellationToken cancellationToken = default)
    {
        IList<ScanInstanceDto> instances;
        using (_listLock.EnterScope())
        {
            instances = _scanInstances;
        }
        
        if (instances.Count == 0)
        {
            return false;
        }

        var healthyCount = 0;

        foreach (var instance in instances)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            if (await IsUnavailable(instance.Id, cancellationToken))
            {
                continue;
            }

            var response = await healthCheckFunc(instance, cancellationToken);
            if (response.Result == HandlerResponse.ResultType.Success)
            {
                healthyCount++;
            }
        }

        // The percentage is truncated toward zero. Example: 2 healthy out of 3 gives 66.67, stored
        // as 66, which fails a threshold of 67 and passes a threshold of 66.
        var healthyPercentage = (int)((double)healthyCount / instances.Count * MaxPercent);
        return healthyPercentage >= healthyPercentThreshold;
    }

    /// <summary>
    /// Takes its own snapshot of the list and makes one cache existence check per instance, one
    /// after another.
    /// </summary>
    private async Task<int> GetUnavailableScanInstancesCount(CancellationToken cancellationToken)
    {
        IList<ScanInstanceDto> instances;
        using (_listLock.EnterScope())
        {
            instances = _scanInstances;
        }
        
        var unavailableCounter = 0;
        foreach (var scanInstance in instances)
        {
            cancellationToken.ThrowIfCancellationRequested();
            
            if (await IsUnavailable(scanInstance.Id, cancellationToken))
            {
                unavailableCounter++;
            }
        }
        return unavailableCounter;
    }

    private async Task<bool> IsUnavailable(string scanInstanceId, CancellationToken cancellationToken)
    {
        // The key format must match the one written by MakeScanInstanceUnavailable, or marked
        // instances would never be seen as unavailable.
        var isUnavailable = await _cacheHashService.CacheItemKeyExists(
            $"MDSS-Cache-Scan-Instance-Unavailable.{scanInstanceId}",
            cancellationToken);
        
        return isUnavailable;
    }
    
    [LoggerMessage(LogLevel.Information, "Load balancer associated to Scan Pool with ID {scanPoolId} returned the Scan Instance with URL {nextScanInstanceUrl} for objectId {objectId}")]    
    private partial void LogNextScanInstanceReturned(string scanPoolId, string nextScanInstanceUrl, string objectId);
    
    [LoggerMessage(LogLevel.Information, "Loaded Scan Instances list with {availableInstances} available instances in load balancer associated to Scan Pool with ID {scanPoolId} ({scanPoolName})")]    
    private partial void LogScanInstancesList(int availableInstances, string scanPoolId, string scanPoolName);
    
    [LoggerMessage(LogLevel.Information, "The following Scan Instance is now unavailable: {scanInstanceId}")]    
    private partial void LogScanInstanceUnavailable(string scanInstanceId);
    
    [LoggerMessage(LogLevel.Warning, "Scan instance {scanInstanceUrl} (ID: {scanInstanceId}) is marked unavailable, trying next instance")]    
    private partial void LogScanInstanceMarkedUnavailable(string scanInstanceUrl, string scanInstanceId);
    
    [LoggerMessage(LogLevel.Warning, "Scan instance {scanInstanceUrl} (ID: {scanInstanceId}) is unhealthy, trying next instance. Visited {visitedCount}/{totalCount}")]    
    private partial void LogScanInstanceUnhealthy(string scanInstanceUrl, string scanInstanceId, int visitedCount, int totalCount);
}
