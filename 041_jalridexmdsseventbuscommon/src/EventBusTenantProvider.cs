/*
 * Supplies the tenant id for event bus messages: the injected provider's value when multi-tenancy
 * is enabled, and null otherwise.
 */
using jalridex.mdcs.common;
using System;

namespace jalridex.mdss.eventbus.common;

public class EventBusTenantProvider : IEventBusTenantProvider
{
    private readonly ITenantProvider _tenantProvider;

    public EventBusTenantProvider(ITenantProvider tenantProvider)
    {
        _tenantProvider = tenantProvider ?? throw new ArgumentNullException(nameof(tenantProvider));
    }

    public string TenantId => EnvironmentVariable.MultiTenantEnabled ? _tenantProvider.TenantId : null;
}
