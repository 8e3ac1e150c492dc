using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Response for a get user permissions query.
/// </summary>
[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetUserPermissionsQueryResponse : HandlerResponse
{
    /// <summary>
    /// The effective permissions for the user (union of role-based and direct permissions).
    /// </summary>
    public IEnumerable<string> EffectivePermissions { get; init; } = null!;
    
    /// <summary>
    /// The roles assigned to the user.
    /// </summary>
    public IEnumerable<UserRoleAssignmentDto> Roles { get; init; } = null!;
    
    /// <summary>
    /// The direct permissions assigned to the user.
    /// </summary>
    public IEnumerable<UserPermissionDto> DirectPermissions { get; init; } = null!;
}
