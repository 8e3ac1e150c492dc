/*
 * Requirement and handler for read-only administrative access that check only local role names,
 * not SSO group claims. A full Administrator also passes, and anyone else fails the authorization
 * outright.
 */
using Microsoft.AspNetCore.Authorization;

namespace jalridex.mdcs.api.gateway;


public sealed class LocalReadOnlyAdministratorRoleRequirement : IAuthorizationRequirement
{
    
}

public sealed class LocalReadOnlyAdministratorRoleAuthorizationHandler : AuthorizationHandler<LocalReadOnlyAdministratorRoleRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext   context, LocalReadOnlyAdministratorRoleRequirement requirement)
    {
        if (context.User.IsInRole("ReadOnlyAdministrator") ||
            context.User.IsInRole("Administrator"))
        {
            context.Succeed(requirement);
        }
        else
        {
            context.Fail();
        }
        return Task.CompletedTask;
    }
}
