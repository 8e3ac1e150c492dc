/*
 * Grants a permission directly to a user, outside of any role. It looks up an existing link for
 * the same user and permission and rejects the request if one is found. Otherwise it stores a new
 * link with a random Guid, the caller's optional expiry and the current UTC time, and maps the
 * repository's boolean result to success or internal error.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class AssignPermissionToUserCommandHandler : IRequestHandler<AssignPermissionToUserCommandRequest, AssignPermissionToUserCommandResponse>
{
    private readonly IAbacRepository _abacRepository;

    public AssignPermissionToUserCommandHandler(IAbacRepository AbacRepository)
    {
        _abacRepository = AbacRepository;
    }

    public async Task<AssignPermissionToUserCommandResponse> Handle(AssignPermissionToUserCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Any link found here blocks the grant; this handler does not compare that link's
        // ExpiresAt with the current time.
        var existing = await _abacRepository.GetUserPermissionByUserPermission(request.UserId, request.PermissionId, cancellationToken);
        if (existing is not null)
        {
            return new AssignPermissionToUserCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_ALREADY_ASSIGNED",
                ResponseMessage = "This permission is already assigned to the user"
            };
        }

        var userPermission = new UserPermission
        {
            Id = Guid.NewGuid(),
            UserId = request.UserId,
            PermissionId = request.PermissionId,
            ExpiresAt = request.ExpiresAt,
            CreatedAt = DateTime.UtcNow
        };

        var added = await _abacRepository.AddUserPermission(userPermission, cancellationToken);
        return new AssignPermissionToUserCommandResponse
        {
            Result = added
                ? HandlerResponse.ResultType.Success
                : HandlerResponse.ResultType.InternalError,
            ResponseKey = added ? "REST_API_MSG_SUCCESS" : "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = added ? "Successful request" : "An error occurred"
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AssignPermissionToUserCommandRequest : IRequest<AssignPermissionToUserCommandResponse>
{
    public required string UserId { get; init; }
    public required Guid PermissionId { get; init; }
    /// <summary>
    /// A null ExpiresAt means the grant never expires; DeletePermissionCommandHandler counts such
    /// links, and links with a future expiry, as still in use.
    /// </summary>
    public DateTime? ExpiresAt { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AssignPermissionToUserCommandResponse : HandlerResponse;
