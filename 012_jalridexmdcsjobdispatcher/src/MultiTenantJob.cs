using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

// When using multi-tenant, we should follow these rules:
// - Do not touch the DatabaseContext, we should create new DatabaseContext when running new job For each tenant
// - Do not touch the TenantProvider.TenantId, we should update TenantProvider.TenantId to the right tenant for each job.
internal abstract class MultiTenantJob(IMediator mediator, ITenantProvider tenantProvider) : Job
{
    private readonly IMediator _mediator = mediator;
    private readonly ITenantProvider _tenantProvider = tenantProvider;

    /// <summary>
    /// With multi-tenancy off, DoJob runs once with no tenant switch; otherwise it runs once per
    /// tenant, in the order the tenant query returns them.
    /// </summary>
    protected override async Task DoJobInternal(CancellationToken cancellationToken)
    {
        if (!EnvironmentVariable.MultiTenantEnabled)
        {
            await DoJob(cancellationToken);
            return;
        }

        var tenantsResponse = await _mediator.Send(new GetTenantsQueryRequest(), cancellationToken);
        // A failed or null tenant list skips the whole cycle for every tenant rather than running
        // without a tenant set.
        if (tenantsResponse.Result != jalridex.mdss.core.infrastructure.RestResponse.ResultType.Success || tenantsResponse.Tenants == null)
        {
            Log.Error("Failed to retrieve tenants for {JobName}", JobName);
            return;
        }

        foreach (var tenant in tenantsResponse.Tenants)
        {
            // The tenant must be configured before DoJob so tenant-scoped services inside it
            // resolve to this tenant; an exception from one tenant's DoJob ends the loop for the
            // remaining tenants.
            _tenantProvider.ConfigureFromTenant(tenant.Id);
            await DoJob(cancellationToken);
        }
    }

    protected override TemplateLog GetJobTemplateLog(string tenantId = "")
    {
        if (!tenantId.IsNullOrWhiteSpace())
        {
            // A zero RunInterval is what marks a job as one-time in the log text; an empty or
            // whitespace tenantId drops the tenant field.
            return RunInterval == TimeSpan.Zero
                ? new TemplateLog("one time job {JobName} at {JobStartTime} for tenant {TenantId}", [JobName, DateTime.UtcNow, tenantId])
                : new TemplateLog("periodic job {JobName} at {JobStartTime} for tenant {TenantId}", [JobName, DateTime.UtcNow, tenantId]);
        }
        return RunInterval == TimeSpan.Zero
            ? new TemplateLog("one time job {JobName} at {JobStartTime}", [JobName, DateTime.UtcNow])
            : new TemplateLog("periodic job {JobName} at {JobStartTime}", [JobName, DateTime.UtcNow]);
    }
}
