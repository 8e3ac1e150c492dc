/*
 * Grants the administrator requirement only to users in the Administrator role, and fails it for
 * everyone else.
 */
using Microsoft.AspNetCore.Authorization;

namespace jalridex.mdcs.api.gateway;

public sealed class AdministratorRoleRequirement : IAuthorizationRequirement
{
}

public sealed class AdministratorRoleAuthorizationHandler : AuthorizationHandler<AdministratorRoleRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, AdministratorRoleRequirement requirement)
    {
        if (context.User.IsInRole("Administrator"))
        {
            context.Succeed(requirement);
        }
        else
        {
            // Calling Fail makes authorization fail even if another handler succeeds for this
            // requirement.
            context.Fail();
        }

        return Task.CompletedTask;
    }
}
