/*
 * EF Core context that exposes groups, accounts and storages on top of TenantScopedSqlDbContext.
 * OnModelCreating first runs the base setup, then applies every IEntityTypeConfiguration in this
 * assembly, then registers the tenant filter for each of the three entities.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
internal class StoragesDbContext : TenantScopedSqlDbContext
{
    public DbSet<GroupSql> Groups { get; set; }
    public DbSet<AccountSql> Accounts { get; set; }
    public DbSet<StorageSql> Storages { get; set; }

    public StoragesDbContext(DbContextOptions<StoragesDbContext> options, ITenantProvider tenantProvider) : base(options, tenantProvider)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // Picks up the account, group and storage configuration classes by reflection, so a new
        // configuration class in this assembly is applied without being listed here.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(StoragesDbContext).Assembly);

        // Every TenantScopedSql entity should be here to apply global filter
        ApplyTenantFilter<GroupSql>(modelBuilder);
        ApplyTenantFilter<AccountSql>(modelBuilder);
        ApplyTenantFilter<StorageSql>(modelBuilder);
    }
}
