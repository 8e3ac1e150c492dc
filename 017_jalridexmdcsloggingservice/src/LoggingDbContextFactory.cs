/*
 * Builds a LoggingDbContext for design-time Entity Framework tooling. It uses Npgsql and a default
 * tenant provider.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using jalridex.mdcs.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext Factory")]
internal class LoggingDbContextFactory : IDesignTimeDbContextFactory<LoggingDbContext>
{
    public LoggingDbContext CreateDbContext(string[] args)
    {
        DbContextOptionsBuilder<LoggingDbContext> optionsBuilder = new();
        // The PostgreSQL connection string is read from the POSTGRESQL_URL environment variable.
        optionsBuilder.UseNpgsql(Environment.GetEnvironmentVariable("POSTGRESQL_URL"));

        // A new default TenantProvider is used here.
        TenantProvider tenantProvider = new();
        return new LoggingDbContext(optionsBuilder.Options, tenantProvider);
    }
}
