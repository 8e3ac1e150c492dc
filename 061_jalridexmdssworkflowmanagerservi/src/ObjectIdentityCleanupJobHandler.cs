/*
 * Handles a scheduled object-identity cleanup job by giving the shared cleanup runner a delegate.
 * The delegate opens a DI scope for the job's tenant and runs the object identities cleanup
 * service, returning its result. No payload is read.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Handles scheduled object-identity cleanup jobs: removes the identities no file refers to any more.
/// </summary>
internal sealed class ObjectIdentityCleanupJobHandler(IServiceScopeFactory scopeFactory, IEventBusService eventBusService, IActiveJobTracker activeJobTracker)
    : IObjectIdentityCleanupJobHandler
{
    public Task Handle(ExecuteScheduledJobEvent message, CancellationToken cancellationToken) =>
        CleanupJobsHelper.RunScheduledCleanupJob(message, eventBusService, activeJobTracker, "Object identity",
            async ct =>
            {
                // A fresh tenant scope per run keeps scoped services, the cleanup service among
                // them, from being shared across jobs or tenants.
                using var scope = scopeFactory.CreateScopeForTenant(message.TenantId);
                return await scope.ServiceProvider.GetRequiredService<IObjectIdentitiesCleanupService>().CleanObjectsDependencies(ct);
            },
            cancellationToken);
}
