/*
 * Meets the EventBridge requirement only for users who have both the ServiceRole role and a scope
 * claim equal to AwsEventBridge.
 */
using Microsoft.AspNetCore.Authorization;

namespace jalridex.mdcs.api.gateway;

public sealed class EventBridgeServiceRoleRequirement : IAuthorizationRequirement
{
}

public sealed class EventBridgeServiceRoleAuthorizationHandler : AuthorizationHandler<EventBridgeServiceRoleRequirement>
{
    //using scopes aws-eventbridge
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, EventBridgeServiceRoleRequirement requirement)
    {
        if (context.User.IsInRole("ServiceRole") && context.User.HasClaim("scope", "AwsEventBridge"))
        {
            context.Succeed(requirement);
        }

        // A non-match leaves the requirement unmet without calling Fail, so another handler can
        // still satisfy it.
        return Task.CompletedTask;
    }
}
