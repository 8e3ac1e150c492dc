/*
 * Two authorization handlers succeed when the user holds an administrator role, either as a local
 * role or through the SSO role helper. Otherwise they fail the whole authorization. The read-only
 * variant also accepts full administrators, so an administrator meets both requirements.
 */
using Microsoft.AspNetCore.Authorization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;


public sealed class LocalOrSsoAdministratorRoleAuthorizationHandler : AuthorizationHandler<LocalOrSsoAdministratorRoleRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext   context, LocalOrSsoAdministratorRoleRequirement requirement)
    {
        if (context.User.IsInRole("Administrator") ||
            SsoRoleHelper.IsInRole(context, UserRole.Administrator))
        {
            context.Succeed(requirement);
        }
        else
        {
            // Fail marks the context as failed, so access is denied even if another handler
            // succeeds for the same requirement.
            context.Fail();
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// Marker requirement carrying no data; it is met by the handler below.
/// </summary>
public sealed class LocalOrSsoReadOnlyAdministratorRoleRequirement : IAuthorizationRequirement
{
    
}

public sealed class LocalOrSsoReadOnlyAdministratorRoleAuthorizationHandler : AuthorizationHandler<LocalOrSsoReadOnlyAdministratorRoleRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext   context, LocalOrSsoReadOnlyAdministratorRoleRequirement requirement)
    {
        if (context.User.IsInRole("ReadOnlyAdministrator") ||
            SsoRoleHelper.IsInRole(context, UserRole.ReadOnlyAdministrator) ||
            context.User.IsInRole("Administrator") ||
            SsoRoleHelper.IsInRole(context, UserRole.Administrator))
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
