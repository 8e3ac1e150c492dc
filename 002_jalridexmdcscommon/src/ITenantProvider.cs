/*
 * Holds the current tenant id, which the EF tenant filter reads once SetTenantId has set it.
 */
namespace jalridex.mdcs.common;

public interface ITenantProvider
{
    string TenantId { get; }

    void SetTenantId(string tenantId);
}
