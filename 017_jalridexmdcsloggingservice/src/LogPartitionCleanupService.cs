/*
 * Drops old, empty log partitions through the repository while holding a Redis-backed distributed
 * lock. Every call uses the single key in LockKey, and the repository call receives the token that
 * the lock passes in.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdcs.logging.service;

internal sealed class LogPartitionCleanupService : ILogPartitionCleanupService
{
    private ISerilogLogRepository _logRepository;
    private RedisDistributedLock _distributedLock;

    private const string LockKey = "DropPartition:logs:lock";

    public LogPartitionCleanupService(ISerilogLogRepository logRepository, RedisDistributedLock distributedLock) {
        _logRepository = logRepository;
        _distributedLock = distributedLock;
    }

    public Task DropEmptyOldPartitions(DateTime retentionDate,  CancellationToken cancellationToken)
    {
        return _distributedLock.RunExclusiveAsync(
                LockKey,
                ct => _logRepository.DropEmptyOldPartitions(retentionDate, ct), 
                cancellationToken
            );
    }
}
