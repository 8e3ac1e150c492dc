/*
 * Builds a ScanningDbContext for EF Core design-time tooling such as migrations, where no
 * dependency injection container is available.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using jalridex.mdcs.common;
using System;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext Factory")]
internal class ScanningDbContextFactory : IDesignTimeDbContextFactory<ScanningDbContext>
{
    public ScanningDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ScanningDbContext>();
        // The Npgsql connection string is read from the POSTGRESQL_URL environment variable.
        optionsBuilder.UseNpgsql(Environment.GetEnvironmentVariable("POSTGRESQL_URL"));

        // Constructed directly because the context requires a tenant provider and no container
        // exists at design time.
        var tenantProvider = new TenantProvider(); // Create instance manually

        return new ScanningDbContext(optionsBuilder.Options, tenantProvider);
    }
}
