/*
 * Maps role, permission, role binding and user permission entities to DTOs for the ABAC side of
 * the service. Roles keep structured PermissionDto items built by the permission mapper. Role
 * bindings and user permissions instead flatten each permission into one "Action:Resource" string.
 * The navigation properties read here (Role, Permissions, Permission) must already be loaded on
 * the entities passed in.
 */
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.identity.service;

internal static class AbacMapperExtensions
{
    /// <summary>
    /// With includePermissions false, Permissions is null rather than an empty list, so a null
    /// value means the permissions were not requested, not that the role has none.
    /// </summary>
    internal static RoleDto ToDto(this Role role, bool includePermissions = true)
    {
        return new RoleDto
        {
            Id = role.Id,
            Name = role.Name,
            Permissions = includePermissions ? role.Permissions.Select(p => p.ToDto()).ToList() : null
        };
    }

    internal static PermissionDto ToDto(this Permission permission)
    {
        return new PermissionDto
        {
            Id = permission.Id,
            Action = permission.Action,
            Resource = permission.Resource
        };
    }

    /// <summary>
    /// Each permission of the bound role becomes one string; for example, Action "read" and
    /// Resource "devices" give "read:devices".
    /// </summary>
    internal static RoleBindingDto ToDto(this RoleBinding roleBinding)
    {
        return new RoleBindingDto
        {
            Id = roleBinding.Id,
            RoleName = roleBinding.Role.Name,
            Permissions = roleBinding.Role.Permissions.Select(p => p.Action + ":" + p.Resource).ToList(),
            ExpiresAt = roleBinding.ExpiresAt
        };
    }

    internal static UserPermissionDto ToDto(this UserPermission userPermission)
    {
        return new UserPermissionDto
        {
            Id = userPermission.Id,
            PermissionName = userPermission.Permission.Action + ":" + userPermission.Permission.Resource,
            ExpiresAt = userPermission.ExpiresAt
        };
    }

    /// <summary>
    /// The Select is deferred and runs only when the result is enumerated, so the source must still
    /// be readable then.
    /// </summary>
    internal static IEnumerable<PermissionDto> ToDtos(this IEnumerable<Permission> permissions)
    {
        return permissions.Select(p => p.ToDto());
    }
}
