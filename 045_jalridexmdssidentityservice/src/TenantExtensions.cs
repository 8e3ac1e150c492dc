/*
 * Copies a tenant's Id, customer name and timestamps into a TenantDto; a null tenant throws
 * NullReferenceException.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

internal static class TenantExtensions
{
    public static TenantDto ConvertToDto(this Tenant tenant)
    {
        return new TenantDto
        {
            Id = tenant.Id,
            CustomerName = tenant.CustomerName,
            CreatedAt = tenant.CreatedAt,
            LastUpdated = tenant.LastUpdated
        };
    }
}
