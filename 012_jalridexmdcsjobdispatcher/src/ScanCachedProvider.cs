/*
 * Keeps scan records in a hash cache under keys of the form "Scan-Content-{id}" and writes their
 * AdditionalProperties back to storage through an update-scan RPC on the event bus. Reads try the
 * cache first and fall back to a get-by-id RPC. Update methods load the scan the same way, apply a
 * caller-supplied mutation and store it with a 30-day absolute expiry. WriteToCache stops after
 * the cache write, WriteToCacheAndFlushAsync also pushes the result to the database, and
 * FlushToDatabaseAsync pushes whatever is cached without changing it. Every RPC uses the tenant
 * from the event-bus tenant provider.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

using Scan = jalridex.mdcs.models.Scan;
namespace jalridex.mdcs.job.dispatcher;

public sealed class ScanCachedProvider(
    IEventBusService jobDispatcherEventBusService,
    ICacheServiceFactory jobDispatcherCacheServiceFactory,
    IEventBusTenantProvider eventBusTenantProvider)
    : IWriteThroughCachedProvider<ScanDto>
{
    private readonly IEventBusService _eventBusService = jobDispatcherEventBusService;
    private readonly ICacheServiceFactory _cacheServiceFactory = jobDispatcherCacheServiceFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        // nameof on the alias yields "Scan", and every method builds the same key, so for id "abc"
        // they all read and write "Scan-Content-abc".
        var cacheKey = $"{nameof(Scan)}-Content-{id}";
        var cacheService = _cacheServiceFactory.CreateHashService();
        // A false result is logged as a warning and returned; callers get no exception.
        var removed = await cacheService.RemoveCacheItem(cacheKey, cancellationToken);
        if (!removed)
        {
            Log.Warning("Failed to remove scan in cache for key: {CacheKey}", cacheKey);
            return false;
        }

        return true;
    }

    public async Task<bool> FlushToDatabaseAsync(string id, CancellationToken cancellationToken)
    {
        var cacheKey = $"{nameof(Scan)}-Content-{id}";
        var cacheService = _cacheServiceFactory.CreateHashService();
        // Only the cached copy is flushed; when it has expired or was never written, nothing is
        // fetched from the service and false is returned.
        var objectScan = await cacheService.Get<ScanDto>(cacheKey, cancellationToken);
        if (objectScan == null)
        {
            Log.Error("Unable to update scan {Id} from cache to database. The scan was not found in the cache.", id);
            return false;
        }

        return await FlushObjectToDatabase(id, objectScan, cancellationToken);
    }

    public async Task<bool> WriteToCacheAndFlushAsync(string id, Action<ScanDto> updateDefinition,
        CancellationToken cancellationToken)
    {
        var cacheKey = $"{nameof(Scan)}-Content-{id}";
        var cacheService = _cacheServiceFactory.CreateHashService();
        var existingScan = await cacheService.Get<ScanDto>(cacheKey, cancellationToken);
        if (existingScan == null)
        {
            // On a cache miss the scan is fetched by id; here only the presence of a first scan
            // decides the outcome, so a null or empty list ends the call with false before
            // anything is mutated.
            var getScansEvent = new GetScanEvent
            {
                Filter = new GetScanEventFilter
                {
                    ScanId = [id]
                },
                QueryToCall = GetScanQueryToCall.GetById,
                TenantId = _eventBusTenantProvider.TenantId
            };

            var scansResponse =
                await _eventBusService.PublishGetScanRpcEvent(getScansEvent, cancellationToken);

            existingScan = scansResponse.Scans?.FirstOrDefault();
            if (existingScan == null)
            {
                Log.Error("Unable to update scan {Id} in cache. The scan was not found.", id);
                return false;
            }
        }

        // The mutation runs on the object that is then cached, so the cache holds the updated copy
        // even when the following database flush fails.
        updateDefinition(existingScan!);

        await cacheService.Set(cacheKey, existingScan,
            new CacheOptions
            {
                ExpirationType = ExpirationType.Absolute,
                ExpirationTimeSpan = TimeSpan.FromDays(30)
            }, cancellationToken);

        // The returned flag comes from the flush alone, not from the cache write.
        return await FlushObjectToDatabase(id, existingScan, cancellationToken);
    }

    /// <summary>
    /// Sends only the id and AdditionalProperties, attributed to a "System" user, so other fields
    /// changed by an update delegate are not written by this method.
    /// </summary>
    private async Task<bool> FlushObjectToDatabase(string id, ScanDto objectScan, CancellationToken cancellationToken)
    {
        try
        {
            var updateRpcResponse = await _eventBusService.PublishUpdateScanRpcEvent(new UpdateScanEvent
            {
                Scan = new UpdateScanDto
                {
                    ScanId = id,
                    AdditionalProperties = objectScan.AdditionalProperties
                },
                UserInfo = new UserInfo
                {
                    UserId = "System",
                    UserName = "System"
                },
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

            if (updateRpcResponse.Result == RpcResponse.ResultType.Success)
            {
                return true;
            }

            Log.Error("Failed to update scan from cache to database: {Id}", id);
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to update scan from cache to database: {Id}", id);
            return false;
        }
    }


    public async Task<ScanDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheService = _cacheServiceFactory.CreateHashService();
        var objectScan = await cacheService.Get<ScanDto>($"{nameof(Scan)}-Content-{id}", cancellationToken);
        if (objectScan != null) // Return from cache
        {
            return objectScan;
        }

        var getScansEvent = new GetScanEvent
        {
            Filter = new GetScanEventFilter
            {
                ScanId = [id]
            },
            QueryToCall = GetScanQueryToCall.GetById,
            TenantId = _eventBusTenantProvider.TenantId
        };

        var scansResponse = await _eventBusService.PublishGetScanRpcEvent(getScansEvent, cancellationToken);

        // This path also checks the result type. A successful reply with an empty list still
        // returns null through FirstOrDefault without logging, and a scan fetched here is not
        // written to the cache.
        if (scansResponse.Scans == null || scansResponse.Result != RpcResponse.ResultType.Success)
        {
            Log.Error("Scan with id {ScanId} not found in job dispatcher service", id);
            return null;
        }

        objectScan = scansResponse.Scans.FirstOrDefault();
        return objectScan;
    }

    /// <summary>
    /// Overwrites any cached copy with the given item without loading it first or touching the
    /// database.
    /// </summary>
    public async Task<bool> WriteToCache(string id, ScanDto item, CancellationToken cancellationToken)
    {
        return await _cacheServiceFactory.CreateHashService().Set($"{nameof(Scan)}-Content-{id}", item,
            new CacheOptions
            {
                ExpirationType = ExpirationType.Absolute,
                ExpirationTimeSpan = TimeSpan.FromDays(30)
            }, cancellationToken);
    }

    /// <summary>
    /// Same load, mutate and store steps as WriteToCacheAndFlushAsync, but it stops after the cache
    /// write and returns the result of Set.
    /// </summary>
    public async Task<bool> WriteToCache(string id, Action<ScanDto> updateDefinition,
        CancellationToken cancellationToken)
    {
        var cacheService = _cacheServiceFactory.CreateHashService();

        var scan = await cacheService.Get<ScanDto>($"{nameof(Scan)}-Content-{id}", cancellationToken);

        if (scan == null)
        {
            var scanFilter = new GetScanEvent
            {
                Filter = new GetScanEventFilter
                {
                    ScanId = [id]
                },
                QueryToCall = GetScanQueryToCall.GetById,
                TenantId = _eventBusTenantProvider.TenantId
            };

            var scansResponse =
                await _eventBusService.PublishGetScanRpcEvent(scanFilter, cancellationToken);
            scan = scansResponse.Scans?.FirstOrDefault();

            if (scan == null)
            {
                Log.Error("Unable to update scan {Id} in cache. The scan was not found.", id);
                return false;
            }
        }

        updateDefinition(scan);
        return await cacheService.Set($"{nameof(Scan)}-Content-{id}", scan,
            new CacheOptions
            {
                ExpirationType = ExpirationType.Absolute,
                ExpirationTimeSpan = TimeSpan.FromDays(30)
            }, cancellationToken);
    }
}
