/*
 * Lets EF Core design-time tools create StoragesDbContext outside the running host. It builds
 * Npgsql options from the POSTGRESQL_URL environment variable and supplies a newly constructed
 * TenantProvider in place of one from dependency injection.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using jalridex.mdcs.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext Factory")]
internal class StoragesDbContextFactory : IDesignTimeDbContextFactory<StoragesDbContext>
{
    public StoragesDbContext CreateDbContext(string[] args)
    {
        var options = new DbContextOptionsBuilder<StoragesDbContext>();
        options.UseNpgsql(Environment.GetEnvironmentVariable("POSTGRESQL_URL"));
        var tenantProvider = new TenantProvider();
        return new StoragesDbContext(options.Options, tenantProvider);
    }
}
