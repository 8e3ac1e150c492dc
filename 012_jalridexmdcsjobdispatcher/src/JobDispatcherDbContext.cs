/*
 * Entity Framework Core context for scheduled jobs, built on the tenant-scoped SQL base context.
 * Its model is assembled in order: the base model, then every entity configuration in this
 * assembly, then the base class's tenant filter on ScheduledJob.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using Microsoft.EntityFrameworkCore;

namespace jalridex.mdcs.job.dispatcher;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
#pragma warning disable CS9124 // Parameter is captured into the state of the enclosing type and its value is also used for initialization.
internal sealed class JobDispatcherDbContext(DbContextOptions<JobDispatcherDbContext> options, ITenantProvider tenantProvider) : TenantScopedSqlDbContext(options, tenantProvider)
#pragma warning restore CS9124 // Parameter is captured into the state of the enclosing type and its value is also used for initialization.
{
    public DbSet<ScheduledJob> ScheduledJobs { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // This picks up ScheduledJobEntityTypeConfiguration, which maps ScheduledJob to the
        // scheduled_jobs table with its indexes and column types.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(JobDispatcherDbContext).Assembly);

        ApplyTenantFilter<ScheduledJob>(modelBuilder);
    }
}
