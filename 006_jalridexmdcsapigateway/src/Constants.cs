/*
 * Exposes the authorization policy names under Constants.Authorization.Policies. Each one is a
 * const copy of the matching Policy constant, so it can be used in attribute arguments.
 */
namespace jalridex.mdcs.api.gateway
{
    internal static class Constants
    {
        internal static class Authorization
        {
            internal static class Policies
            {
                public const string HasAdministrativePrivileges = Policy.HasAdministrativePrivileges;
                public const string HasReadOnlyPrivileges = Policy.HasReadOnlyPrivileges;
                public const string HasServicePrivileges = Policy.HasServicePrivileges;
            }
        }
    }
}
