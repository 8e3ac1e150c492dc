using System.Linq.Expressions;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

/// <summary>
/// Base of the PostgreSQL contexts. With MULTI_TENANT_ENABLED, entities passed to ApplyTenantFilter
/// only show rows of the tenant in the ITenantProvider, and new rows get that tenant on save;
/// otherwise TenantId stays NULL. Audit timestamps are set on every save.
/// </summary>
public abstract class TenantScopedSqlDbContext : DbContext
{
    private const string TenantIdProperty = nameof(IMultiTenant.TenantId);
    private readonly ITenantProvider? _tenantProvider;

    protected TenantScopedSqlDbContext(DbContextOptions options, ITenantProvider? tenantProvider) : base(options)
    {
        _tenantProvider = tenantProvider;
    }

    /// <summary>
    /// Read by the query filters on every query; null when no tenant applies.
    /// </summary>
    private string? CurrentTenantId =>
        EnvironmentVariable.MultiTenantEnabled && _tenantProvider is not null ? _tenantProvider.TenantId : null;

    protected void ApplyTenantFilter<TEntity>(ModelBuilder modelBuilder, Expression<Func<TEntity, bool>>? additionalFilter = null)
        where TEntity : class
    {
        var entity = modelBuilder.Entity<TEntity>();
        // NULL is the tenant of single-tenant rows, so the column is nullable whatever the CLR type says.
        entity.Property<string>(TenantIdProperty).IsRequired(false);

        Expression<Func<TEntity, bool>>? filter = _tenantProvider is null
            ? null
            : e => CurrentTenantId == null || EF.Property<string>(e, TenantIdProperty) == CurrentTenantId;

        if (additionalFilter is not null)
            filter = filter is null ? additionalFilter : filter.And(additionalFilter);

        if (filter is not null)
            entity.HasQueryFilter(filter);
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        StampEntries();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        StampEntries();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private void StampEntries()
    {
        var now = DateTime.UtcNow;
        foreach (var entry in ChangeTracker.Entries())
        {
            var hasTenant = entry.Metadata.FindProperty(TenantIdProperty) is not null;
            switch (entry.State)
            {
                case EntityState.Added:
                    if (entry.Entity is IAuditable added)
                    {
                        added.CreatedAt ??= now;
                        added.LastUpdated ??= now;
                    }

                    if (hasTenant && entry.Property(TenantIdProperty).CurrentValue is null && CurrentTenantId is { } tenantId)
                        entry.Property(TenantIdProperty).CurrentValue = tenantId;
                    break;
                case EntityState.Modified:
                    if (entry.Entity is IAuditable modified)
                    {
                        modified.LastUpdated = now;
                        // A whole-entity Update of an object built without CreatedAt keeps the stored value.
                        if (modified.CreatedAt is null)
                            entry.Property(nameof(IAuditable.CreatedAt)).IsModified = false;
                    }

                    if (hasTenant && entry.Property(TenantIdProperty).CurrentValue is null)
                        entry.Property(TenantIdProperty).IsModified = false;
                    break;
            }
        }
    }
}
