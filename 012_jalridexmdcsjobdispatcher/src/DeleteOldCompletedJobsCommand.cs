/*
 * Deletes completed scheduled jobs that are older than a retention period read from the
 * environment. The request carries no data and the handler returns Unit. The repository performs
 * the deletion and returns a count; the handler logs only when that count is positive, and adds
 * the event bus tenant id when multi-tenant mode is on.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class DeleteOldCompletedJobsCommandRequest : IRequest<Unit>;

internal sealed class DeleteOldCompletedJobsCommandHandler(
    IScheduledJobRepository scheduledJobRepository,
    IEventBusTenantProvider eventBusTenantProvider)
    : IRequestHandler<DeleteOldCompletedJobsCommandRequest, Unit>
{
    public async Task<Unit> Handle(DeleteOldCompletedJobsCommandRequest request, CancellationToken cancellationToken)
    {
        // For example, with a retention of 30 days and a run at noon UTC, the cutoff is noon UTC
        // thirty days earlier.
        var cutoff = DateTime.UtcNow - TimeSpan.FromDays(EnvironmentVariable.CompletedJobRetentionDays);

        var deletedCount = await scheduledJobRepository.DeleteCompletedOlderThan(cutoff, cancellationToken);
        if (deletedCount > 0)
        {
            if (EnvironmentVariable.MultiTenantEnabled)
                Log.Debug("Deleted {Count} completed scheduled jobs older than {Cutoff} for tenant {TenantId}.", deletedCount, cutoff, eventBusTenantProvider.TenantId);
            else
                Log.Debug("Deleted {Count} completed scheduled jobs older than {Cutoff}.", deletedCount, cutoff);
        }

        return Unit.Value;
    }
}
