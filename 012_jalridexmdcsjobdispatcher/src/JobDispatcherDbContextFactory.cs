/*
 * Builds the job dispatcher context for design-time tooling, connecting through PostgreSQL with
 * the connection string read from the POSTGRESQL_URL environment variable.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using jalridex.mdcs.common;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext Factory")]
// Used for EF Core Entity Migration (https://learn.microsoft.com/en-us/ef/core/cli/dbcontext-creation)
internal class JobDispatcherDbContextFactory : IDesignTimeDbContextFactory<JobDispatcherDbContext>
{
    /// <summary>
    /// The args array is never read; all settings come from the environment.
    /// </summary>
    public JobDispatcherDbContext CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<JobDispatcherDbContext>();
        builder.UseNpgsql(Environment.GetEnvironmentVariable("POSTGRESQL_URL"));
        // A new TenantProvider is made here because no service container supplies one at design
        // time.
        var tenantProvider = new TenantProvider();
        return new JobDispatcherDbContext(builder.Options, tenantProvider);
    }
}
