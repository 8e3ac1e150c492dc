/*
 * Creates a DI scope and sets the given tenant on its ITenantProvider before returning it; the
 * caller owns the scope and must dispose it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.common;

public static class ServiceScopeFactoryExtensions
{
    public static IServiceScope CreateScopeForTenant(this IServiceScopeFactory scopeFactory, string tenantId)
    {
        var scope = scopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        tenantProvider.SetTenantId(tenantId);

        return scope;
    }
}
