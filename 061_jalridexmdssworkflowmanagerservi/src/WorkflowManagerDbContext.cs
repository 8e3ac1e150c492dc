/*
 * Entity Framework Core context for the workflow manager, built on a tenant-scoped base that
 * receives the tenant provider. Model building runs the base setup first, then applies every
 * entity configuration in this assembly. Last, it registers a tenant filter on each of the seven
 * entity sets through ApplyTenantFilter. A new entity set needs its own ApplyTenantFilter call to
 * get the same treatment.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.workflowmanager.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
internal class WorkflowManagerDbContext : TenantScopedSqlDbContext
{
    public WorkflowManagerDbContext(DbContextOptions<WorkflowManagerDbContext> options, ITenantProvider tenantProvider)
        : base(options, tenantProvider)
    {
    }

    public DbSet<Scan> Scans { get; set; }

    public DbSet<Workflow> Workflows { get; set; }

    public DbSet<Filters> Filters { get; set; }

    public DbSet<ScanWorkflowSnapshot> ScanWorkflowSnapshots { get; set; }

    public DbSet<WorkflowStatistics> WorkflowStatistics { get; set; }

    public DbSet<ScheduledScan> ScheduledScans { get; set; }

    public DbSet<Remediation> Remediations { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.ApplyConfigurationsFromAssembly(typeof(WorkflowManagerDbContext).Assembly);

        // Each call mirrors one DbSet above, and all seven sets are covered.
        ApplyTenantFilter<Scan>(modelBuilder, null);
        ApplyTenantFilter<Workflow>(modelBuilder, null);
        ApplyTenantFilter<Filters>(modelBuilder, null);
        ApplyTenantFilter<ScanWorkflowSnapshot>(modelBuilder, null);
        ApplyTenantFilter<WorkflowStatistics>(modelBuilder, null);
        ApplyTenantFilter<ScheduledScan>(modelBuilder, null);
        ApplyTenantFilter<Remediation>(modelBuilder, null);
    }
}
