/*
 * Attaches an existing permission to an existing role after a chain of checks, each of which
 * returns an error response early: the role must exist, the permission must exist, and the role
 * must not already hold it. Only after all three pass does it ask the repository to create the
 * link, and a false result from that call becomes an internal error.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class AssignPermissionToRoleCommandHandler : IRequestHandler<AssignPermissionToRoleCommandRequest, AssignPermissionToRoleCommandResponse>
{
    private readonly IAbacRepository _abacRepository;

    public AssignPermissionToRoleCommandHandler(IAbacRepository abacRepository)
    {
        _abacRepository = abacRepository;
    }

    public async Task<AssignPermissionToRoleCommandResponse> Handle(AssignPermissionToRoleCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The role is checked before the permission, so when both ids are unknown the caller gets
        // the role-not-found key.
        var role = await _abacRepository.GetRoleById(request.RoleId, cancellationToken);
        if (role is null)
        {
            return new AssignPermissionToRoleCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_ROLE_NOT_FOUND",
                ResponseMessage = "The role could not be found"
            };
        }

        var permission = await _abacRepository.GetPermissionById(request.PermissionId, cancellationToken);
        if (permission is null)
        {
            return new AssignPermissionToRoleCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_NOT_FOUND",
                ResponseMessage = "The permission could not be found"
            };
        }

        // Duplicate detection reads the Permissions collection on the role returned by
        // GetRoleById; if it already contains the requested id, the caller gets an Error instead
        // of a second link.
        if (role.Permissions.Any(p => p.Id == request.PermissionId))
        {
            return new AssignPermissionToRoleCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_ALREADY_IN_ROLE",
                ResponseMessage = "This permission is already assigned to the role"
            };
        }

        // A false return is reported as InternalError, a server-side failure, which callers can
        // tell apart from the client-side Error results above.
        var added = await _abacRepository.AddPermissionToRole(request.RoleId, request.PermissionId, cancellationToken);
        if (!added)
        {
            return new AssignPermissionToRoleCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        return new AssignPermissionToRoleCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AssignPermissionToRoleCommandRequest : IRequest<AssignPermissionToRoleCommandResponse>
{
    /// <summary>
    /// Both ids must be set when the request is constructed, because they are required init-only
    /// properties.
    /// </summary>
    public required Guid RoleId { get; init; }
    public required Guid PermissionId { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AssignPermissionToRoleCommandResponse : HandlerResponse;
