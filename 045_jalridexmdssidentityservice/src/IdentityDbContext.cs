/*
 * Entity Framework context of the identity service. It maps the user, tour, key, token and
 * access-control entities to their tables and relations. Through its tenant-scoped base, it adds
 * tenant query filters to the entities named at the end of model creation.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DBContext")]
internal class IdentityDbContext : TenantScopedSqlDbContext
{
    public DbSet<User> Users { get; set; }
    public DbSet<UserTour> UserTours { get; set; }
    public DbSet<ApiKey> ApiKeys { get; set; }
    public DbSet<AuthToken> Tokens { get; set; }
    public DbSet<ResetToken> ResetTokens { get; set; }
    public DbSet<Role> Roles { get; set; }
    public DbSet<Permission> Permissions { get; set; }
    public DbSet<RoleBinding> RoleBindings { get; set; }
    public DbSet<UserPermission> UserPermissions { get; set; }

    public IdentityDbContext(DbContextOptions<IdentityDbContext> options, ITenantProvider tenantProvider) : base(options, tenantProvider)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base configuration runs first, so the settings below are applied on top of it.
        base.OnModelCreating(modelBuilder);

        new UserEntityTypeConfiguration().Configure(modelBuilder.Entity<User>());
        new UserTourEntityTypeConfiguration().Configure(modelBuilder.Entity<UserTour>());
        modelBuilder.Entity<ApiKey>(b =>
        {
            b.ToTable("api_keys");
            // The key's UserId is the foreign key behind a user's ApiKeys, so deleting a user
            // deletes its keys.
            b.HasOne<User>().WithMany(u => u.ApiKeys).HasForeignKey(k => k.UserId).OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<AuthToken>().ToTable("tokens");
        modelBuilder.Entity<ResetToken>().ToTable("reset_tokens");
        modelBuilder.Entity<Role>().ToTable("roles");
        modelBuilder.Entity<Permission>().ToTable("permissions");
        // Role and Permission are joined through a role_permissions table that has no entity class
        // of its own.
        modelBuilder.Entity<Role>().HasMany(r => r.Permissions).WithMany(p => p.Roles).UsingEntity("role_permissions");
        modelBuilder.Entity<RoleBinding>(b =>
        {
            b.ToTable("role_bindings");
            // Deleting a role deletes its bindings, and likewise deleting a permission deletes its
            // direct user grants below.
            b.HasOne(rb => rb.Role).WithMany(r => r.RoleBindings).HasForeignKey(rb => rb.RoleId).OnDelete(DeleteBehavior.Cascade);
        });
        modelBuilder.Entity<UserPermission>(b =>
        {
            b.ToTable("user_permissions");
            b.HasOne(up => up.Permission).WithMany(p => p.UserPermissions).HasForeignKey(up => up.PermissionId).OnDelete(DeleteBehavior.Cascade);
        });

        // Each entity listed here gets the base class's tenant filter, and only these entities
        // receive one.
        ApplyTenantFilter<User>(modelBuilder);
        ApplyTenantFilter<UserTour>(modelBuilder);
        ApplyTenantFilter<ApiKey>(modelBuilder);
        ApplyTenantFilter<AuthToken>(modelBuilder);
        ApplyTenantFilter<ResetToken>(modelBuilder);
        ApplyTenantFilter<Role>(modelBuilder);
        ApplyTenantFilter<RoleBinding>(modelBuilder);
        ApplyTenantFilter<UserPermission>(modelBuilder);
    }
}
