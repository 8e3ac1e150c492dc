/*
 * Deletes a permission only when nothing depends on it. It loads the permission together with its
 * roles and user grants, and returns an in-use error if any role holds it or any user grant is
 * still active. Otherwise it asks the repository to delete it, and a false result becomes
 * InternalError.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class DeletePermissionCommandHandler : IRequestHandler<DeletePermissionCommandRequest, DeletePermissionCommandResponse>
{
    private readonly IAbacRepository _abacRepository;

    public DeletePermissionCommandHandler(IAbacRepository abacRepository)
    {
        _abacRepository = abacRepository;
    }

    public async Task<DeletePermissionCommandResponse> Handle(DeletePermissionCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The in-use test below reads Roles and UserPermissions from this result, so it depends on
        // this lookup returning them populated.
        var permission = await _abacRepository.GetPermissionByIdWithUsage(request.PermissionId, cancellationToken);
        if (permission is null)
        {
            return new DeletePermissionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_NOT_FOUND",
                ResponseMessage = "The permission could not be found"
            };
        }

        var now = DateTime.UtcNow;
        // Any role link blocks deletion whatever its state, but a user grant blocks it only when
        // ExpiresAt is null or later than now. Example: with now at 12:00, a grant that expired at
        // 11:00 is ignored, while one expiring at 13:00 or with no expiry keeps the permission in
        // use.
        var inUse = permission.Roles.Count > 0 ||
                    permission.UserPermissions.Any(up => up.ExpiresAt == null || up.ExpiresAt > now);

        if (inUse)
        {
            return new DeletePermissionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_IN_USE",
                ResponseMessage = "The permission cannot be deleted because it is assigned to one or more roles or users"
            };
        }

        var deleted = await _abacRepository.DeletePermission(request.PermissionId, cancellationToken);
        if (!deleted)
        {
            return new DeletePermissionCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_DELETE_FAILED",
                ResponseMessage = "The permission could not be deleted"
            };
        }

        return new DeletePermissionCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeletePermissionCommandRequest : IRequest<DeletePermissionCommandResponse>
{
    public required Guid PermissionId { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeletePermissionCommandResponse : HandlerResponse;
