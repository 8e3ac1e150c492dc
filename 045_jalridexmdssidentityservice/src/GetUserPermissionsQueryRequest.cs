using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Query to get all effective permissions for a user.
/// </summary>
[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetUserPermissionsQueryRequest : IRequest<GetUserPermissionsQueryResponse>
{
    /// <summary>
    /// The user whose effective permissions, role bindings and direct permissions are read; the
    /// handler does not validate it.
    /// </summary>
    public required string UserId { get; init; }
}
