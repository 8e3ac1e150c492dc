/*
 * Caches one logger per tenant id in process-wide dictionaries. A missing logger is built under a
 * per-tenant SemaphoreSlim with a second lookup, so concurrent first requests for a tenant run the
 * factory once. Null or blank tenant ids all map to the empty-string key. Clearing removes the
 * entries and disposes the loggers and semaphores.
 */
using System.Collections.Concurrent;
using Serilog;

namespace jalridex.mdcs.logging.service;

internal static class SerilogLoggerCache
{
    // tenantId → logger
    internal static readonly ConcurrentDictionary<string, ILogger> TenantLoggers = new();

    // To work as lockObj per tenant
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> _tenantLocks = new();

    internal static async Task<ILogger> GetOrCreateLogger(string tenantId, Func<Task<ILogger>> loggerFactory,
        CancellationToken cancellationToken = default)
    {
        tenantId = GetTenantId(tenantId);
        // This lock-free fast path serves every call after the first for a tenant.
        if (TenantLoggers.TryGetValue(tenantId, out var existingLogger))
        {
            return existingLogger;
        }

        var lockObj = _tenantLocks.GetOrAdd(tenantId, _ => new SemaphoreSlim(1, 1));
        await lockObj.WaitAsync(cancellationToken);
        try
        {
            // The second lookup is needed because another caller may have built the logger while
            // this one waited for the semaphore.
            if (TenantLoggers.TryGetValue(tenantId, out existingLogger))
            {
                return existingLogger;
            }

            // If the factory throws, nothing is cached and the finally block still releases the
            // semaphore, so the next call tries again.
            var newLogger = await loggerFactory();
            TenantLoggers.TryAdd(tenantId, newLogger);
            return newLogger;
        }
        finally
        {
            lockObj.Release();
        }
    }

    internal static void ClearTenantLogger(string tenantId)
    {
        tenantId = GetTenantId(tenantId);
        if (TenantLoggers.TryRemove(tenantId, out ILogger? logger))
        {
            (logger as IDisposable)?.Dispose();
        }

        if (_tenantLocks.TryRemove(tenantId, out SemaphoreSlim? lockObj))
        {
            lockObj?.Dispose();
        }
    }

    internal static void ClearAll()
    {
        foreach (var logger in TenantLoggers.Values)
        {
            (logger as IDisposable)?.Dispose();
        }

        TenantLoggers.Clear();

        foreach (var lockObj in _tenantLocks.Values)
        {
            lockObj?.Dispose();
        }

        _tenantLocks.Clear();
    }

    /// <summary>
    /// For example, null, "" and "   " all return "", so those callers share one logger.
    /// </summary>
    internal static string GetTenantId(string? tenantId)
    {
        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            return tenantId;
        }

        return string.Empty;
    }
}
