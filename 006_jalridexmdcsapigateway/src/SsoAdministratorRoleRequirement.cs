/*
 * Requirement and handler pairs for administrative access granted through SSO, both resolved
 * through the shared role helper. The read-only handler also accepts SSO or local full
 * administrators.
 */
using Microsoft.AspNetCore.Authorization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;


public sealed class SsoAdministratorRoleRequirement : IAuthorizationRequirement
{
    
}

public sealed class SsoAdministratorRoleAuthorizationHandler : AuthorizationHandler<SsoAdministratorRoleRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext   context, SsoAdministratorRoleRequirement requirement)
    {
        // The helper also accepts a local role of the same name, so this check is not limited to
        // SSO group claims.
        if (SsoRoleHelper.IsInRole(context, UserRole.Administrator))
        {
            context.Succeed(requirement);
        }
        else
        {
            // Failing here denies access even if another handler for this requirement succeeds.
            context.Fail();
        }

        return Task.CompletedTask;
    }
}

public sealed class SsoReadOnlyAdministratorRoleRequirement : IAuthorizationRequirement
{
    
}

public sealed class SsoReadOnlyAdministratorRoleAuthorizationHandler : AuthorizationHandler<SsoReadOnlyAdministratorRoleRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext   context, SsoReadOnlyAdministratorRoleRequirement requirement)
    {
        if (SsoRoleHelper.IsInRole(context, UserRole.ReadOnlyAdministrator) ||
            SsoRoleHelper.IsInRole(context, UserRole.Administrator) ||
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
