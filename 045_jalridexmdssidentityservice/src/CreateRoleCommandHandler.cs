/*
 * Creates a named role whose permissions are the union of the explicitly requested ids and,
 * optionally, every permission of a template role. It rejects a duplicate name, a missing
 * template, or any id that does not resolve to a permission. Once these checks pass, it stores the
 * role with a version 7 Guid and returns it as a DTO. The checks run in that order, so the first
 * one that fails decides the error key.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.identity.service;

internal sealed class CreateRoleCommandHandler : IRequestHandler<CreateRoleCommandRequest, CreateRoleCommandResponse>
{
    private readonly IAbacRepository _abacRepository;

    public CreateRoleCommandHandler(IAbacRepository AbacRepository)
    {
        _abacRepository = AbacRepository;
    }

    public async Task<CreateRoleCommandResponse> Handle(CreateRoleCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var existingRole = await _abacRepository.GetRoleByName(request.RoleName, cancellationToken);
        if (existingRole is not null)
        {
            return new CreateRoleCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ABAC_ROLE_ALREADY_EXISTS",
                ResponseMessage = "A role with this name already exists"
            };
        }

        // The HashSet drops duplicate ids in the request and, after the template ids are merged
        // in, ids that both sources share. Example: a request of [A, B, A] with a template holding
        // [B, C] gives {A, B, C}, so three lookups follow.
        var permissionIdSet = request.PermissionIds.ToHashSet();

        if (request.TemplateRoleId.HasValue)
        {
            var template = await _abacRepository.GetRoleById(request.TemplateRoleId.Value, cancellationToken);
            if (template is null)
            {
                return new CreateRoleCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_ABAC_ROLE_NOT_FOUND",
                    ResponseMessage = "The role could not be found"
                };
            }

            foreach (var p in template.Permissions)
            {
                //Merge with the request permission ids
                permissionIdSet.Add(p.Id);
            }
        }

        var permissions = new List<Permission>();
        // Each id is fetched with its own repository call, and the first unknown id returns
        // InvalidPermission before AddRole runs, so a role is never stored with only some of its
        // permissions.
        foreach (var id in permissionIdSet)
        {
            var permission = await _abacRepository.GetPermissionById(id, cancellationToken);
            if (permission is null)
            {
                return new CreateRoleCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_ABAC_INVALID_PERMISSION",
                    ResponseMessage = "The specified permission does not exist"
                };
            }

            permissions.Add(permission);
        }

        // The role's list is made of the Permission objects fetched above, not newly built ones.
        var newRole = new Role
        {
            Id = Guid.CreateVersion7(),
            Name = request.RoleName,
            Permissions = permissions
        };

        var added = await _abacRepository.AddRole(newRole, cancellationToken);
        if (!added)
        {
            return new CreateRoleCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }

        return new CreateRoleCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            Role = newRole.ToDto()
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class CreateRoleCommandRequest : IRequest<CreateRoleCommandResponse>
{
    public required string RoleName { get; init; }
    public Guid? TemplateRoleId { get; init; }
    /// <summary>
    /// Defaults to an empty collection, so a role built only from a template, or with no
    /// permissions at all, is accepted.
    /// </summary>
    public IEnumerable<Guid> PermissionIds { get; init; } = [];
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class CreateRoleCommandResponse : HandlerResponse
{
    public RoleDto? Role { get; init; }
}
