/*
 * Creates a single permission from an action and resource pair. It asks the repository whether
 * that pair already exists and returns an Error if it does. Otherwise it builds a permission with
 * a version 7 Guid, stores it, and on success returns the permission mapped to a DTO. A failed
 * store yields InternalError with a permission-specific key rather than the generic error key.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class CreatePermissionCommandHandler : IRequestHandler<CreatePermissionCommandRequest, CreatePermissionCommandResponse>
{
    private readonly IAbacRepository _abacRepository;

    public CreatePermissionCommandHandler(IAbacRepository abacRepository)
    {
        _abacRepository = abacRepository;
    }

    public async Task<CreatePermissionCommandResponse> Handle(CreatePermissionCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Matching rules such as case are decided inside PermissionExists; the bulk AddPermissions
        // handler instead compares in memory using an ordinal "Action:Resource" key.
        var exists = await _abacRepository.PermissionExists(request.Action, request.Resource, cancellationToken);
        if (exists)
        {
            return new CreatePermissionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_ALREADY_EXISTS",
                ResponseMessage = "A permission with this action and resource already exists"
            };
        }

        var permission = new Permission
        {
            Id = Guid.CreateVersion7(),
            Action = request.Action,
            Resource = request.Resource
        };

        var added = await _abacRepository.AddPermission(permission, cancellationToken);
        if (!added)
        {
            return new CreatePermissionCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_ABAC_PERMISSION_CREATE_FAILED",
                ResponseMessage = "The permission could not be created"
            };
        }

        return new CreatePermissionCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Permission = permission.ToDto()
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class CreatePermissionCommandRequest : IRequest<CreatePermissionCommandResponse>
{
    public required string Action { get; init; }
    public required string Resource { get; init; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class CreatePermissionCommandResponse : HandlerResponse
{
    /// <summary>
    /// Set only on success; every error response leaves it null.
    /// </summary>
    public PermissionDto? Permission { get; init; }
}
