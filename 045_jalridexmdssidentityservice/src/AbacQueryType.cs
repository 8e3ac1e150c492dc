/*
 * Lists the reads an access-control query can request, with fixed integer values.
 */
namespace jalridex.mdss.identity.service;

public enum AbacQueryType
{
    GetRoles = 0,
    GetPermissions = 1,
    GetUserPermissions = 2,
    GetRoleById = 3,
    GetPermissionById = 4
}
