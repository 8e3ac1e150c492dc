/*
 * Lists the role, permission and user-binding changes an access-control command can request, each
 * with a fixed integer value.
 */
namespace jalridex.mdss.identity.service;

public enum AbacCommandType
{
    CreateRole = 0,
    AssignRoleToUser = 1,
    RemoveRoleFromUser = 2,
    AssignPermissionToUser = 3,
    RemovePermissionFromUser = 4,
    AddPermissions = 5,
    DeleteRole = 6,
    UpdateRole = 7,
    CreatePermission = 8,
    DeletePermission = 9,
    AssignPermissionToRole = 10,
    RemovePermissionFromRole = 11,
    ReplaceUserRoles = 12
}
