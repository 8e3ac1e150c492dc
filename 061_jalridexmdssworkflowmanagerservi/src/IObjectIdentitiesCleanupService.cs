/*
 * Two cleanup operations: one reports a bool result, and the other removes actions older than a
 * retention time.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface IObjectIdentitiesCleanupService
{
    Task<bool> CleanObjectsDependencies(CancellationToken cancellationToken);

    Task DeleteOldObjectIdentityActions(DateTime retentionDateTime, CancellationToken cancellationToken);
}
