/*
 * Contract for Tenant rows: a system tenant check and fetch, lookup by id or customer name,
 * listing, whole-object update, insert and delete by id.
 */
namespace jalridex.mdss.database.common;

public interface ITenantRepository
{
    /// <summary>
    /// Returns only a bool, while GetSystemTenant returns the row or null.
    /// </summary>
    Task<bool> HasSystemTenant(CancellationToken cancellationToken = default);
    Task<Tenant?> GetSystemTenant(CancellationToken cancellationToken = default);
    Task<Tenant?> GetById(string id, CancellationToken cancellationToken = default);
    Task<Tenant?> GetByName(string customerName, CancellationToken cancellationToken = default);
    Task<IEnumerable<Tenant>> GetAll(CancellationToken cancellationToken = default);
    Task<bool> Update(Tenant updatedTenant, CancellationToken cancellationToken = default);
    Task<bool> Add(Tenant tenant, CancellationToken cancellationToken = default);
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);
}
