/*
 * Contract for dropping empty partitions older than a retention date, with a bool result.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IFilePartitionCleanupService
{
    Task<bool> DropEmptyOldPartitions(DateTime retentionDate, CancellationToken cancellationToken);
}
