/*
 * Handles a scheduled file-partition cleanup job by giving the shared cleanup runner a delegate.
 * The delegate reads the retention time from the job payload and then, inside a DI scope for the
 * job's tenant, drops old empty partitions through the partition cleanup service and returns its
 * result.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Handles scheduled file-partition cleanup jobs: drops empty partitions older than the payload's retention date.
/// </summary>
internal sealed class FilePartitionCleanupJobHandler(IServiceScopeFactory scopeFactory, IEventBusService eventBusService, IActiveJobTracker activeJobTracker)
    : IFilePartitionCleanupJobHandler
{
    public Task Handle(ExecuteScheduledJobEvent message, CancellationToken cancellationToken) =>
        CleanupJobsHelper.RunScheduledCleanupJob(message, eventBusService, activeJobTracker, "File partition",
            async ct =>
            {
                // A payload that parses to null throws with the job id in the message, so no
                // cleanup runs without a retention date.
                var payload = JsonParser<FilePartitionCleanupJobPayload>.Deserialize(message.Payload)
                              ?? throw new InvalidOperationException(
                                  $"Failed to deserialize {nameof(FilePartitionCleanupJobPayload)} for job {message.JobId}");
                // A fresh scope per run is disposed once the await finishes, so tenant-bound
                // services live only for this job.
                using var scope = scopeFactory.CreateScopeForTenant(message.TenantId);
                return await scope.ServiceProvider.GetRequiredService<IFilePartitionCleanupService>().DropEmptyOldPartitions(payload.RetentionDateTime, ct);
            },
            cancellationToken);
}
