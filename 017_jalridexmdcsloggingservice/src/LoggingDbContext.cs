/*
 * Defines the database context for the logging service, with log and external logger sets. Both
 * sets get the base class's tenant filter.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.logging.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
internal sealed class LoggingDbContext(DbContextOptions<LoggingDbContext> options, ITenantProvider tenantProvider) : TenantScopedSqlDbContext(options, tenantProvider)
{
    public DbSet<SerilogLog> Logs { get; init; } = null!;
    public DbSet<ExternalLogger> ExternalLoggers { get; init; } = null!;

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base model setup runs first, then the entity configurations found in this assembly,
        // and finally the tenant filters on the two sets.
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(LoggingDbContext).Assembly);

        ApplyTenantFilter<SerilogLog>(modelBuilder);
        ApplyTenantFilter<ExternalLogger>(modelBuilder);
    }
}
