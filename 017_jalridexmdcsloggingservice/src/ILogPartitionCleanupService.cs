namespace jalridex.mdcs.logging.service;

/// <summary>
/// Drops the empty monthly partitions of the logs table that ended before the retention date.
/// </summary>
public interface ILogPartitionCleanupService
{
    Task DropEmptyOldPartitions(DateTime retentionDate, CancellationToken cancellationToken);
}
