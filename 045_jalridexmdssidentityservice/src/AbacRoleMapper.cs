namespace jalridex.mdss.identity.service;

/// <summary>ABAC roles carry the names of the legacy user roles (for example "SsoAdministrator").</summary>
internal static class AbacRoleMapper
{
    public static string MapUserRoleToAbacRole(UserRole role) => role.ToString();

    public static UserRole MapAbacRoleToUserRole(string? abacRoleName) =>
        Enum.TryParse<UserRole>(abacRoleName, out var role) && Enum.IsDefined(role) ? role : UserRole.None;
}
