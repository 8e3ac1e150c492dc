/*
 * Supplies the licensing tenant id by asking the tenant repository for the system tenant and
 * returning its Id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.license.client;

/// <summary>Provides the system tenant id for license client calls.</summary>
public sealed class LicenseTenantIdProvider : ILicenseTenantIdProvider
{
    private readonly ITenantRepository _tenantRepository;

    public LicenseTenantIdProvider(ITenantRepository tenantRepository)
    {
        _tenantRepository = tenantRepository ?? throw new ArgumentNullException(nameof(tenantRepository));
    }

    public async Task<string> GetTenantIdForLicensingAsync(CancellationToken cancellationToken = default)
    {
        var systemTenant = await _tenantRepository.GetSystemTenant(cancellationToken);
        // Yields null when no system tenant exists. The license handlers then send an empty tenant
        // id.
        return systemTenant?.Id;
    }
}
