/*
 * Entities for role- and permission-based access. Roles and permissions link many-to-many, a
 * RoleBinding grants one role to a user, and a UserPermission grants one permission to a user
 * directly, each grant with an optional expiry. Every entity carries an init-only TenantId, which
 * is fixed once the object is created.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.identity.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class Role : IMultiTenant
{
    public Guid Id { get; set; }
    public required string Name { get; set; }
    public string? TenantId { get; init; }
    public ICollection<Permission> Permissions { get; set; } = new List<Permission>();
    public ICollection<RoleBinding> RoleBindings { get; set; } = new List<RoleBinding>();
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class Permission : IMultiTenant
{
    public Guid Id { get; set; }
    public required string Action { get; set; }
    public required string Resource { get; set; }
    public string? TenantId { get; init; }
    public ICollection<Role> Roles { get; set; } = new List<Role>();
    public ICollection<UserPermission> UserPermissions { get; set; } = new List<UserPermission>();
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class RoleBinding : IMultiTenant
{
    public Guid Id { get; set; }
    public required string UserId { get; set; }
    public Guid RoleId { get; set; }
    /// <summary>
    /// The Role and Permission navigations start as null! and are filled by Entity Framework when
    /// loaded or included. RoleId and PermissionId are the stored keys.
    /// </summary>
    public Role Role { get; set; } = null!;
    public DateTime? ExpiresAt { get; set; }
    /// <summary>
    /// Defaults to the UTC time at which the object is constructed; an assigned or loaded value
    /// replaces it.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? TenantId { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Entities")]
internal sealed class UserPermission : IMultiTenant
{
    public Guid Id { get; set; }
    public required string UserId { get; set; }
    public Guid PermissionId { get; set; }
    public Permission Permission { get; set; } = null!;
    public DateTime? ExpiresAt { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? TenantId { get; init; }
}
