/*
 * Marks tenant-owned entities; the tenant filter compares TenantId with the provider's current
 * value.
 */
namespace jalridex.mdcs.common;

public interface IMultiTenant
{
    string TenantId { get; init; }
}
