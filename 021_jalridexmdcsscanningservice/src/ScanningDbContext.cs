/*
 * EF Core context for scan pools and scan instances. It is built on TenantScopedSqlDbContext, so
 * both sets get the base class's tenant filter.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
internal class ScanningDbContext : TenantScopedSqlDbContext
{
    public ScanningDbContext(DbContextOptions<ScanningDbContext> options, ITenantProvider tenantProvider)
        : base(options, tenantProvider) { }

    public DbSet<ScanPool> ScanPools { get; set; } = null!;
    public DbSet<ScanInstance> ScanInstances { get; set; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base model is built first, then every IEntityTypeConfiguration in this assembly is
        // applied, and then the tenant filters for both entities are added.
        base.OnModelCreating(modelBuilder);

        modelBuilder.ApplyConfigurationsFromAssembly(typeof(ScanningDbContext).Assembly);
        ApplyTenantFilter<ScanPool>(modelBuilder);
        ApplyTenantFilter<ScanInstance>(modelBuilder);
    }
}
