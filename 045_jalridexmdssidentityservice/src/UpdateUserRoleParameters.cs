/*
 * Builds role update parameters from general user update parameters.
 */
namespace jalridex.mdss.identity.service;

public record UpdateUserRoleParameters
{
    public UpdateUserRoleParameters(UpdateUserParameters parameters)
    {
        UserId = parameters.UserId;
        // A missing Role is stored as UserRole.Invalid.
        UserRole = parameters.Role ?? UserRole.Invalid;
    }

    public UserRole UserRole { get; init; }

    public string? UserId { get; init; }
}
