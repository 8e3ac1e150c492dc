using System.Collections;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdss.database.common;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Provides data access for <see cref="Tenant" />.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public sealed class TenantRepository : ITenantRepository
{
    private readonly CrossTenantCommonDbContext efRelationalDatabaseContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="TenantRepository" /> class.
    /// </summary>
    /// <param name="crossTenantCommonDbContext"></param>
    public TenantRepository(CrossTenantCommonDbContext crossTenantCommonDbContext)
    {
        this.efRelationalDatabaseContext = crossTenantCommonDbContext;
    }
    /// <inheritdoc />

    public async Task<bool> HasSystemTenant(CancellationToken cancellationToken = default)
    {
        // True as soon as any tenant row exists, because the system tenant is only the first row
        // by id.
        return await GetSystemTenant(cancellationToken) != null;
    }

    /// <summary>
    /// Gets the default tenant in the system.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>a <see cref="Tenant" /> containing the default customer, null of not exist</returns>
    public async Task<Tenant?> GetSystemTenant(CancellationToken cancellationToken = default) =>
        await efRelationalDatabaseContext.Tenants
            .AsNoTracking()
            .OrderBy(t => t.Id)
            .FirstOrDefaultAsync(cancellationToken);

    /// <summary>
    /// Gets one tenant by its ID.
    /// </summary>
    /// <param name="id">The ID as a <see cref="string" />.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A <see cref="Tenant" /> containing the corresponding tenant.</returns>
    public async Task<Tenant?> GetById(string id, CancellationToken cancellationToken = default)
    {
        return await efRelationalDatabaseContext.Tenants
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);
    }

    /// <summary>
    /// Get one tenant by its name.
    /// </summary>
    /// <param name="customerName"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<Tenant?> GetByName(string customerName, CancellationToken cancellationToken = default)
    {
        // The comparison runs in the database, so case sensitivity follows the column collation.
        return await efRelationalDatabaseContext.Tenants
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CustomerName == customerName, cancellationToken);
    }
    /// <summary>
    /// Gets all tenants.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns> <see cref="IEnumerable" /> containing all tenants.</returns>
    public async Task<IEnumerable<Tenant>> GetAll(CancellationToken cancellationToken = default)
    {
        // Rows come back in no guaranteed order, since no OrderBy is applied.
        return await efRelationalDatabaseContext.Tenants
            .AsNoTracking()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Updates a tenant.
    /// </summary>
    /// <param name="updatedTenant"></param>
    /// <param name="cancellationToken"></param>
    /// <returns> whether the tenant was updated.</returns>
    public async Task<bool> Update(Tenant updatedTenant, CancellationToken cancellationToken = default)
    {
        // Update marks every property as modified, so fields left unset on the passed object
        // overwrite the stored values. An entity with the same key already tracked by this context
        // will make this call throw.
        efRelationalDatabaseContext.Tenants.Update(updatedTenant);
        // False when SaveChanges affected no row; a tenant deleted in the meantime surfaces as a
        // concurrency exception, not false.
        return await efRelationalDatabaseContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// Adds a tenant.
    /// </summary>
    /// <param name="tenant"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<bool> Add(Tenant tenant, CancellationToken cancellationToken = default)
    {
        // A duplicate key is only detected by the database during SaveChangesAsync, which then
        // throws.
        efRelationalDatabaseContext.Tenants.Add(tenant);
        return await efRelationalDatabaseContext.SaveChangesAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// Deletes a tenant.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns> whether the tenant was deleted.</returns>
    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        // ExecuteDeleteAsync runs a single DELETE in the database without loading or tracking the
        // row and without calling SaveChanges; the count it returns is the number of rows removed,
        // so an unknown id gives false rather than an error.
        return await efRelationalDatabaseContext.Tenants.Where(x => x.Id == id).ExecuteDeleteAsync(cancellationToken) > 0;
    }
}
