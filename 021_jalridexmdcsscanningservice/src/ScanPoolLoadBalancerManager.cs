/*
 * Keeps one load balancer per scan pool in a process-local cache, backed by the pool's
 * configuration in a shared hash cache that never expires. InitializeLoadBalancers loads every
 * pool through a mediator query. GetLoadBalancer resolves a single pool lazily: first the local
 * cache, then the hash cache, then the database. UpdateLoadBalancers applies add, delete and
 * update events. Every balancer is created in AddLoadBalancer, which writes the shared cache
 * before the local one.
 */
using System.Text.Json;
using MediatR;
using jalridex.mdcs.scanning;
using jalridex.mdcs.scanning;
using jalridex.mdss.caching;
using jalridex.mdss.optel;
using Microsoft.Extensions.Logging;

namespace jalridex.mdcs.scanning.service;

#nullable enable

/// <inheritdoc/>
internal sealed class ScanPoolLoadBalancerManager : IScanPoolLoadBalancerManager
{
  private readonly ICacheHashService _cacheHashService;
  private readonly IMediator _mediator;
  private readonly ILoadBalancerLocalCache _localCache;
  private readonly ITraceService? _traceService;
  private readonly IMetricsService _metricsService;
  private readonly IScanPoolLoadBalancerLogger _logger;
  private readonly ILoggerFactory _loggerFactory;

  public ScanPoolLoadBalancerManager(
    ICacheServiceFactory cacheServiceFactory,
    IMediator mediator,
    ILoadBalancerLocalCache localCache,
    ITraceService? traceService,
    IMetricsService metricsService,
    IScanPoolLoadBalancerLogger logger,
    ILoggerFactory loggerFactory
  )
  {
    // CreateHashService is called once here, and that single hash service is also handed to every
    // ScanPoolLoadBalancer this manager builds.
    _cacheHashService =
      cacheServiceFactory?.CreateHashService()
      ?? throw new ArgumentNullException(nameof(cacheServiceFactory));
    _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
    _localCache = localCache ?? throw new ArgumentNullException(nameof(localCache));
    _traceService = traceService;
    _metricsService = metricsService;
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
  }

  /// <summary>
  /// For example, pool ID "p1" gives the key "ScanPool:p1:Config". Add, delete, refresh and lookup
  /// all build keys this way, so they reach the same entry.
  /// </summary>
  private static string GetScanPoolCacheKey(string scanPoolId) => $"ScanPool:{scanPoolId}:Config";

  /// <inheritdoc/>
  public async Task InitializeLoadBalancers(
    string tenantId,
    CancellationToken cancellationToken = default
  )
  {
    cancellationToken.ThrowIfCancellationRequested();

    GetMultipleScanPoolsQueryResponse multipleScanPoolsQueryResponse = await _mediator.Send(
      new GetMultipleScanPoolsQueryRequest(),
      cancellationToken
    );

    var scanPools = multipleScanPoolsQueryResponse.ScanPools;

    // A null or empty list returns before the tenant is logged and leaves the local cache
    // untouched. The tenant ID only feeds log messages and does not filter the query.
    if (scanPools == null || !scanPools.Any())
    {
      _logger.LogScanPoolsListEmpty("Scan Pools list is empty");
      return;
    }

    _logger.LogTryingToFindScanPools(tenantId);

    // Pools are added one after another, and an exception from any of them stops the loop and
    // skips the success log.
    foreach (ScanPoolDto scanPool in scanPools)
    {
      await AddLoadBalancer(scanPool, cancellationToken);
    }

    _logger.LogSuccessfullyInitialized(tenantId);
  }

  /// <inheritdoc/>
  public async Task<IScanPoolLoadBalancer> GetLoadBalancer(
    string scanPoolId,
    CancellationToken cancellationToken = default
  )
  {
    if (_localCache.TryGet(scanPoolId, out IScanPoolLoadBalancer? loadBalancer))
    {
      return loadBalancer;
    }

    // On a local miss the shared cache is read first, so the database query runs only when that
    // key is absent.
    var scanPool = await _cacheHashService.Get<ScanPoolDto>(
      GetScanPoolCacheKey(scanPoolId),
      cancellationToken
    );

    if (scanPool == null)
    {
      var response = await _mediator.Send(
        new GetSingleScanPoolQueryRequest
        {
          SingleScanPoolFilter = new SingleScanPoolFilter { ScanPoolId = scanPoolId },
        },
        cancellationToken
      );
      // A missing response, a non-Success result and a null pool all count as not found, and the
      // exception reaches the caller.
      if (
        response == null
        || response.Result != common.HandlerResponse.ResultType.Success
        || response.ScanPool == null
      )
      {
        throw new LoadBalancerNotFoundException(
          $"Scan Pool with ID {scanPoolId} not found in cache or database"
        );
      }

      scanPool = response.ScanPool;
    }

    // AddLoadBalancer also writes the shared cache entry, so a pool fetched from the database is
    // cached for later lookups.
    await AddLoadBalancer(scanPool, cancellationToken);

    // The local cache is read again instead of using the instance built inside AddLoadBalancer. If
    // TryAdd found an entry already under this ID, the cached one is returned.
    if (_localCache.TryGet(scanPoolId, out IScanPoolLoadBalancer? newLoadBalancer))
    {
      return newLoadBalancer;
    }

    throw new LoadBalancerNotFoundException(
      $"Scan Pool with ID {scanPoolId} not found after adding to cache"
    );
  }

  /// <inheritdoc/>
  public async Task UpdateLoadBalancers(
    RefreshScanPoolEvent refreshScanPoolEvent,
    CancellationToken cancellationToken = default
  )
  {
    cancellationToken.ThrowIfCancellationRequested();

    switch (refreshScanPoolEvent.ScanPoolActionType)
    {
      case ScanPoolActionType.Add:
        // Add and Update events need ScanPool to be set, and Delete needs ScanPoolId; the
        // null-forgiving operators check neither.
        await AddLoadBalancer(refreshScanPoolEvent.ScanPool!, cancellationToken);
        break;
      case ScanPoolActionType.Delete:
        await DeleteLoadBalancer(refreshScanPoolEvent.ScanPoolId!, cancellationToken);
        break;
      case ScanPoolActionType.Update:
        await RefreshLoadBalancer(refreshScanPoolEvent.ScanPool!, cancellationToken);
        break;
      default:
        throw new ArgumentOutOfRangeException(nameof(ScanPoolActionType));
    }
  }

  private async Task AddLoadBalancer(
    ScanPoolDto scanPool,
    CancellationToken cancellationToken = default
  )
  {
    cancellationToken.ThrowIfCancellationRequested();

    // The shared entry is written before TryAdd. On a duplicate, the stored configuration is
    // replaced while the existing local balancer stays unchanged.
    await _cacheHashService.Set(
      GetScanPoolCacheKey(scanPool.Id),
      scanPool,
      new CacheOptions { ExpirationType = ExpirationType.NoExpiration },
      cancellationToken
    );

    var loadBalancer = new ScanPoolLoadBalancer(
      scanPool.ScanInstances,
      scanPool,
      _cacheHashService,
      _traceService,
      _loggerFactory.CreateLogger<ScanPoolLoadBalancer>()
    );
    if (_localCache.TryAdd(scanPool.Id, loadBalancer))
    {
      // Instance URLs are recorded as metrics only when a new balancer was actually stored.
      _metricsService.Record(() =>
      {
        _metricsService.RecordScanPoolsData(
          scanPoolId: scanPool.Id,
          scanInstanceUrls: scanPool.ScanInstances.Select(t => t.Url)
        );
      });

      _logger.LogLoadBalancerAdded(scanPool.Id, scanPool.Name);
    }
    else
    {
      _logger.LogLoadBalancerAlreadyExists(scanPool.Id, scanPool.Name);
    }

    await Task.CompletedTask;
  }

  private async Task DeleteLoadBalancer(
    string scanPoolId,
    CancellationToken cancellationToken = default
  )
  {
    cancellationToken.ThrowIfCancellationRequested();

    // The shared entry is removed whether or not a local balancer exists, so a later
    // GetLoadBalancer for this ID falls through to the database.
    await _cacheHashService.RemoveCacheItem(
      GetScanPoolCacheKey(scanPoolId),
      cancellationToken
    );

    if (_localCache.TryRemove(scanPoolId))
    {
      _logger.LogLoadBalancerRemoved(scanPoolId);
    }
    else
    {
      _logger.LogLoadBalancerNotFoundForRemoval(scanPoolId);
    }
  }

  private async Task RefreshLoadBalancer(
    ScanPoolDto scanPool,
    CancellationToken cancellationToken = default
  )
  {
    cancellationToken.ThrowIfCancellationRequested();
    try
    {
      // Update Cache
      await _cacheHashService.Set(
        GetScanPoolCacheKey(scanPool.Id),
        scanPool,
        new CacheOptions { ExpirationType = ExpirationType.NoExpiration },
        cancellationToken
      );

      // Reload Load Balancer
      if (_localCache.TryGet(scanPool.Id, out IScanPoolLoadBalancer? loadBalancer))
      {
        // A cached balancer is reloaded in place with the new instance list. If none is cached,
        // only the shared entry changes, and metrics are still recorded.
        await loadBalancer!.LoadScanInstancesList(scanPool.ScanInstances, cancellationToken);
      }

      _metricsService.Record(() =>
      {
        _metricsService.RecordScanPoolsData(
          scanPoolId: scanPool.Id,
          scanInstanceUrls: scanPool.ScanInstances.Select(t => t.Url)
        );
      });
    }
    catch (LoadBalancerNotFoundException ex)
    {
      // Only LoadBalancerNotFoundException is caught here. It is logged and the success log is
      // skipped, while any other exception propagates.
      _logger.LogLoadBalancerRefreshFailed(ex, scanPool.Id);
      return;
    }

    _logger.LogLoadBalancerRefreshed(scanPool.Id);
  }
}
