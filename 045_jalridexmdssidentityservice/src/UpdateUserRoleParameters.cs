namespace jalridex.mdss.identity.service;

/// <summary>
/// UserRole is a string and still has to be parsed into a role.
/// </summary>
public record UpdateUserRoleParameters
{
    public required string UserRole { get; init; }

    /// <summary>
    /// Requestor and target are kept apart so the two can be compared.
    /// </summary>
    public required string RequestorUserId { get; init; }

    public required string TargetUserId { get; init; }
}
