/*
 * Design-time factory that EF Core tools use to build the context outside dependency injection,
 * for example when creating migrations.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext Factory")]
internal class WorkflowManagerDbContextFactory : IDesignTimeDbContextFactory<WorkflowManagerDbContext>
{
    public WorkflowManagerDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<WorkflowManagerDbContext>();
        // The connection string comes from the POSTGRESQL_URL environment variable, and a freshly
        // constructed TenantProvider is passed to the context.
        optionsBuilder.UseNpgsql(
            Environment.GetEnvironmentVariable("POSTGRESQL_URL"));

        var tenantProvider = new TenantProvider();

        return new WorkflowManagerDbContext(optionsBuilder.Options, tenantProvider);
    }
}
