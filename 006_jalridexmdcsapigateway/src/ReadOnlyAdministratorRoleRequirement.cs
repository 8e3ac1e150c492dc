/*
 * Lets users in either the ReadOnlyAdministrator or the Administrator role meet the read-only
 * requirement, so full administrators also pass read-only checks. Anyone else fails.
 */
using Microsoft.AspNetCore.Authorization;

namespace jalridex.mdcs.api.gateway
{
    public sealed class ReadOnlyAdministratorRoleRequirement : IAuthorizationRequirement
    {
    }

    public sealed class ReadOnlyAdministratorRoleAuthorizationHandler : AuthorizationHandler<ReadOnlyAdministratorRoleRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ReadOnlyAdministratorRoleRequirement requirement)
        {
            if (context.User.IsInRole("ReadOnlyAdministrator")
                || context.User.IsInRole("Administrator"))
            {
                context.Succeed(requirement);
            }
            else
            {
                // Fail blocks access even when another handler for this requirement would succeed.
                context.Fail();
            }

            return Task.CompletedTask;
        }
    }
}
