/*
 * Re-exposes the Policy class's administrative and read-only policy name constants under this
 * gateway namespace.
 */
namespace jalridex.mdcs.api.gateway
{
    internal static class UserPrivilege
    {
        public const string HasAdministrativePrivileges = Policy.HasAdministrativePrivileges;
        public const string HasReadOnlyPrivileges = Policy.HasReadOnlyPrivileges;
    }
}
