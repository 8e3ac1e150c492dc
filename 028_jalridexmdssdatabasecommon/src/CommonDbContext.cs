/*
 * EF Core context for the shared tables, built on TenantScopedSqlDbContext. OnModelCreating runs
 * the base model setup, applies each entity's configuration class, and then registers the base
 * class's tenant filter for every entity except Tenant. The public constructor hands the injected
 * ITenantProvider to the base. The protected one passes null instead and accepts untyped options,
 * so a derived context can reuse this model with its own options type.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

/// <summary>
/// Settings, tenants, events, SSO, retention, onboarding, certificate, OCM and re-encryption saga
/// tables, seen through the tenant filter of the current tenant.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
public class CommonDbContext : TenantScopedSqlDbContext
{
    public CommonDbContext(DbContextOptions<CommonDbContext> options, ITenantProvider tenantProvider) : base(options, tenantProvider)
    {
    }

    /// <summary>
    /// Untyped DbContextOptions let a subclass supply options built for its own context type; no
    /// tenant provider reaches the base from this path.
    /// </summary>
    protected CommonDbContext(DbContextOptions options) : base(options, null)
    {
    }

    public DbSet<Settings> Settings { get; set; }
    public DbSet<Tenant> Tenants { get; set; }
    public DbSet<MdssEvent> Events { get; set; }
    public DbSet<SsoConfig> SsoConfig { get; set; }
    public DbSet<RetentionConfig> RetentionsConfig { get; set; }
    public DbSet<Onboarding> Onboarding { get; set; }
    public DbSet<Certificate> Certificates { get; set; }
    public DbSet<OcmInformation> OcmInformation { get; set; }
    public DbSet<ReEncryptionSaga> ReEncryptionSagas { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Runs first, so whatever the base model configures is already in place before the entity
        // configurations below add to it.
        base.OnModelCreating(modelBuilder);

        // Each entity gets a DbSet, a Configure call and, if tenant-owned, an ApplyTenantFilter
        // call here; a new entity that skips the last step has its queries built without the
        // tenant filter.
        new SettingsEntityTypeConfiguration().Configure(modelBuilder.Entity<Settings>());
        ApplyTenantFilter<Settings>(modelBuilder);
        // Tenant is the one entity in this context that is not passed to ApplyTenantFilter.
        new TenantsEntityTypeConfiguration().Configure(modelBuilder.Entity<Tenant>());
        new EventsEntityTypeConfiguration().Configure(modelBuilder.Entity<MdssEvent>());
        ApplyTenantFilter<MdssEvent>(modelBuilder);
        new SsoConfigEntityTypeConfiguration().Configure(modelBuilder.Entity<SsoConfig>());
        ApplyTenantFilter<SsoConfig>(modelBuilder);
        new RetentionsConfigEntityTypeConfiguration().Configure(modelBuilder.Entity<RetentionConfig>());
        ApplyTenantFilter<RetentionConfig>(modelBuilder);
        new OnboardingEntityTypeConfiguration().Configure(modelBuilder.Entity<Onboarding>());
        ApplyTenantFilter<Onboarding>(modelBuilder);
        new CertificateEntityTypeConfiguration().Configure(modelBuilder.Entity<Certificate>());
        ApplyTenantFilter<Certificate>(modelBuilder);
        new OcmInformationEntityTypeConfiguration().Configure(modelBuilder.Entity<OcmInformation>());
        ApplyTenantFilter<OcmInformation>(modelBuilder);
        new ReEncryptionSagaEntityTypeConfiguration().Configure(modelBuilder.Entity<ReEncryptionSaga>());
        ApplyTenantFilter<ReEncryptionSaga>(modelBuilder);
    }
}
