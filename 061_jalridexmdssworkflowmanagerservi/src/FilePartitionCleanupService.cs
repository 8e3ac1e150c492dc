/*
 * Runs the file repository's removal of empty partitions older than a retention date through
 * RedisDistributedLock.RunExclusiveAsync under one constant key, and returns whatever bool that
 * call yields.
 */
using jalridex.mdss.caching;

using jalridex.mdss.database.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class FilePartitionCleanupService : IFilePartitionCleanupService
{
    private readonly IFileRepository _fileRepository;
    private readonly RedisDistributedLock _distributedLock;
    /// <summary>
    /// The key is a constant, so every instance of this service contends for the same lock entry.
    /// </summary>
    private const string LockKey = "DropPartition:files:lock";
    public FilePartitionCleanupService(IFileRepository fileRepository, RedisDistributedLock distributedLock)
    {
        _fileRepository = fileRepository;
        _distributedLock = distributedLock;
    }

    public Task<bool> DropEmptyOldPartitions(DateTime retentionDate, CancellationToken cancellationToken)
        => _distributedLock.RunExclusiveAsync(
            lockKey: LockKey,
            work: ct => _fileRepository.DropEmptyOldPartitions(retentionDate, ct),
            cancellationToken: cancellationToken);
}
