/*
 * Binds a role to a user, following the same steps as the direct permission grant. A lookup by
 * user and role rejects the request if a binding already exists; otherwise a new binding is stored
 * with a random Guid, the optional expiry and the current UTC creation time. The repository's
 * boolean result decides between success and internal error.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class AssignRoleToUserCommandHandler : IRequestHandler<AssignRoleToUserCommandRequest, AssignRoleToUserCommandResponse>
{
    private readonly IAbacRepository _abacRepository;

    public AssignRoleToUserCommandHandler(IAbacRepository AbacRepository)
    {
        _abacRepository = AbacRepository;
    }

    public async Task<AssignRoleToUserCommandResponse> Handle(AssignRoleToUserCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only the user and role pair is matched; as far as this handler checks, a found binding
        // blocks the request whatever its ExpiresAt.
        var existingBinding = await _abacRepository.GetRoleBindingByUserRole(request.UserId, request.RoleId, cancellationToken);
        if (existingBinding is not null)
        {
            return new AssignRoleToUserCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_ROLE_ALREADY_ASSIGNED",
                ResponseMessage = "This role is already assigned to the user"
            };
        }

        var roleBinding = new RoleBinding
        {
            Id = Guid.NewGuid(),
            UserId = request.UserId,
            RoleId = request.RoleId,
            ExpiresAt = request.ExpiresAt,
            CreatedAt = DateTime.UtcNow
        };

        var added = await _abacRepository.AddRoleBinding(roleBinding, cancellationToken);
        return new AssignRoleToUserCommandResponse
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
internal sealed class AssignRoleToUserCommandRequest : IRequest<AssignRoleToUserCommandResponse>
{
    public required string UserId { get; init; }
    public required Guid RoleId { get; init; }
    public DateTime? ExpiresAt { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AssignRoleToUserCommandResponse : HandlerResponse;
