/*
 * Defines the tenant-scoped EF Core context for files, scan results, engine sets, object
 * identities, their actions and daily statistics. OnModelCreating runs the base model setup first.
 * Then, for each of the nine entity types exposed as DbSets, it applies that type's configuration
 * and immediately passes the type to ApplyTenantFilter from the base context.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.database.common;

/// <summary>
/// The options and tenant provider go straight to the base context; this class keeps no state
/// beyond its DbSets.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
public sealed class FilesDbContext(DbContextOptions<FilesDbContext> options, ITenantProvider tenantProvider) : TenantScopedSqlDbContext(options, tenantProvider)
{
    // DbSets
    public DbSet<File> Files { get; set; }
    public DbSet<CoreScanResult> ScanResults { get; set; }
    public DbSet<ArchiveScanResult> ArchiveScanResults { get; set; }
    public DbSet<CoreEnginesInformation> CoreEnginesInformation { get; set; }
    public DbSet<FileVersion> FileVersions { get; set; }
    public DbSet<ObjectIdentity> ObjectIdentity { get; set; }
    public DbSet<ObjectIdentityAction> ObjectIdentityActions { get; set; }
    public DbSet<ObjectRemediationAction> ObjectRemediationActions { get; set; }
    public DbSet<DailyScanStats> DailyScanStats { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Base configuration runs before the entity mappings, so settings below for the same types
        // are applied on top of it.
        base.OnModelCreating(modelBuilder);

        // Calling Configure directly on modelBuilder.Entity<T>() has the same effect as passing
        // the configuration object to modelBuilder.ApplyConfiguration.
        new FileEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<File>());
        ApplyTenantFilter<File>(modelBuilder);

        new ScanResultsEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<CoreScanResult>());
        ApplyTenantFilter<CoreScanResult>(modelBuilder);

        new ArchiveScanResultsEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<ArchiveScanResult>());
        ApplyTenantFilter<ArchiveScanResult>(modelBuilder);


        new CoreEnginesInformationEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<CoreEnginesInformation>());
        ApplyTenantFilter<CoreEnginesInformation>(modelBuilder);


        new FileVersionEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<FileVersion>());
        ApplyTenantFilter<FileVersion>(modelBuilder);


        new ObjectIdentityEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<ObjectIdentity>());
        ApplyTenantFilter<ObjectIdentity>(modelBuilder);


        new ObjectIdentityActionEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<ObjectIdentityAction>());
        ApplyTenantFilter<ObjectIdentityAction>(modelBuilder);


        new ObjectRemediationActionEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<ObjectRemediationAction>());
        ApplyTenantFilter<ObjectRemediationAction>(modelBuilder);


        new DailyScanStatsEntityTypeConfiguration()
            .Configure(modelBuilder.Entity<DailyScanStats>());
        ApplyTenantFilter<DailyScanStats>(modelBuilder);



    }
}
