/*
 * Declares the storage contract for access control: roles, permissions, bindings of roles to
 * users, direct user permissions, and two per-user read queries. Every method is asynchronous and
 * takes an optional cancellation token. Roles and permissions are addressed by Guid, while users
 * are addressed by string id. Most writes return a bool, and single-row lookups return nullable
 * entities.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.identity.service;

internal interface IAbacRepository
{
    // --- Roles ---
    Task<IEnumerable<Role>> GetAllRoles(CancellationToken cancellationToken = default);
    /// <summary>
    /// The nullable result lets a lookup by name report a missing role as null.
    /// </summary>
    Task<Role?> GetRoleByName(string name, CancellationToken cancellationToken = default);
    Task<Role?> GetRoleById(Guid id, CancellationToken cancellationToken = default);
    Task<bool> AddRole(Role role, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both the new name and the permission id list accept null, so one call can change either or
    /// both.
    /// </summary>
    Task<bool> UpdateRole(Guid id, string? newName, List<Guid>? permissionIds, CancellationToken cancellationToken = default);
    Task<bool> DeleteRole(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Answers whether any user is still bound to the role, as a plain bool.
    /// </summary>
    Task<bool> HasActiveRoleBindings(Guid roleId, CancellationToken cancellationToken = default);

    // --- Permissions ---
    Task<IEnumerable<Permission>> GetAllPermissions(CancellationToken cancellationToken = default);
    Task<bool> PermissionExists(string action, string resource, CancellationToken cancellationToken = default);
    Task<Permission?> GetPermissionById(Guid permissionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A second by-id lookup that differs from the plain one only by name, kept alongside it.
    /// </summary>
    Task<Permission?> GetPermissionByIdWithUsage(Guid permissionId, CancellationToken cancellationToken = default);
    Task<bool> AddPermission(Permission permission, CancellationToken cancellationToken = default);
    Task<bool> DeletePermission(Guid id, CancellationToken cancellationToken = default);
    Task<bool> AddPermissionToRole(Guid roleId, Guid permissionId, CancellationToken cancellationToken = default);
    Task<bool> RemovePermissionFromRole(Guid roleId, Guid permissionId, CancellationToken cancellationToken = default);

    // --- Role Bindings ---
    Task<IEnumerable<RoleBinding>> GetRoleBindingsByUserId(string userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A binding is found by the pair of user id and role id, not by its own id.
    /// </summary>
    Task<RoleBinding?> GetRoleBindingByUserRole(string userId, Guid roleId, CancellationToken cancellationToken = default);
    Task<bool> AddRoleBinding(RoleBinding roleBinding, CancellationToken cancellationToken = default);
    Task<bool> DeleteRoleBinding(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other writes it returns a bare Task, so the caller gets no success flag.
    /// </summary>
    Task ReplaceUserRoleBindings(string userId, IEnumerable<Guid> roleIds, CancellationToken cancellationToken = default);

    // --- User Permissions ---
    Task<IEnumerable<UserPermission>> GetUserPermissionsByUserId(string userId, CancellationToken cancellationToken = default);
    /// <summary>
    /// A direct user permission is found by the pair of user id and permission id.
    /// </summary>
    Task<UserPermission?> GetUserPermissionByUserPermission(string userId, Guid permissionId, CancellationToken cancellationToken = default);
    Task<bool> AddUserPermission(UserPermission userPermission, CancellationToken cancellationToken = default);
    Task<bool> DeleteUserPermission(Guid id, CancellationToken cancellationToken = default);

    // --- User-level queries ---
    /// <summary>Returns the permission names granted to the user.</summary>
    Task<IEnumerable<string>> GetAllUserPermissions(string userId, CancellationToken cancellationToken = default);

    /// <summary>Returns the roles bound to the user.</summary>
    Task<List<Role>> GetUserRoles(string userId, CancellationToken cancellationToken = default);
}
