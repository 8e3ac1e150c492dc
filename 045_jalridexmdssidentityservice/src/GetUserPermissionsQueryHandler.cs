/*
 * Builds a user's permission picture from three repository reads made one after another: the
 * effective permission names, the role bindings and the direct permission grants. Bindings without
 * a loaded Role and grants without a loaded Permission are logged and dropped. The effective list
 * is passed through as the repository returns it.
 */
using Serilog;

namespace jalridex.mdss.identity.service;

/// <summary>
/// Handles the retrieval of all effective permissions for a user.
/// </summary>
internal sealed class GetUserPermissionsQueryHandler(IAbacRepository AbacRepository) : IRequestHandler<GetUserPermissionsQueryRequest, GetUserPermissionsQueryResponse>
{
    private readonly IAbacRepository _repository = AbacRepository;

    public async Task<GetUserPermissionsQueryResponse> Handle(GetUserPermissionsQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var userId = request.UserId;

        // Get effective permissions (role-based + direct)
        var effectivePermissions = await _repository.GetAllUserPermissions(userId, cancellationToken);

        // Get role bindings for detailed role information
        var roleBindings = await _repository.GetRoleBindingsByUserId(userId, cancellationToken);
        var roles = new List<UserRoleAssignmentDto>();
        
        // A binding whose Role is null can't supply RoleName, so it is skipped with a warning
        // instead of failing the whole query.
        foreach (var binding in roleBindings)
        {
            if (binding.Role == null)
            {
                Log.Warning("RoleBinding {RoleBindingId} for user {UserId} has no associated Role - skipping", binding.Id, userId);
                continue;
            }
            
            roles.Add(new UserRoleAssignmentDto
            {
                BindingId = binding.Id,
                RoleId = binding.RoleId,
                RoleName = binding.Role.Name,
                ExpiresAt = binding.ExpiresAt
            });
        }

        // Get direct permissions
        var userPermissions = await _repository.GetUserPermissionsByUserId(userId, cancellationToken);
        var directPermissions = new List<UserPermissionDto>();
        
        // Same rule as for roles: only grants that have a Permission reach ToDto.
        foreach (var up in userPermissions)
        {
            if (up.Permission == null)
            {
                Log.Warning("UserPermission {UserPermissionId} for user {UserId} has no associated Permission - skipping", up.Id, userId);
                continue;
            }
            
            directPermissions.Add(up.ToDto());
        }

        // The spread copies effectivePermissions into a new collection. The skips above don't
        // filter it, because it comes from its own repository call.
        return new GetUserPermissionsQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            EffectivePermissions = [.. effectivePermissions],
            Roles = roles,
            DirectPermissions = directPermissions
        };
    }
}
