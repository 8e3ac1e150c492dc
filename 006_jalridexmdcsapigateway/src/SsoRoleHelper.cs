/*
 * Passes when the user holds the role's enum name as a local role, or has a "groups" claim whose
 * value matches that name exactly and case-sensitively.
 */
using Microsoft.AspNetCore.Authorization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;


 internal static class SsoRoleHelper
{
    internal static bool IsInRole(AuthorizationHandlerContext context, UserRole role)
    {
        var isSsoRole = context.User.Claims.Any(o => o.Type == "groups" && o.Value.Equals(role.ToString()));
        return context.User.IsInRole(role.ToString()) || isSsoRole;
    }
}
